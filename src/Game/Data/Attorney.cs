/*
 * Holds a budget of commands split among farming, commerce, development and anti-disaster work,
 * plus three automation flags and an operator id. The four allocation setters all go through
 * _adjustCommand. It accepts a new value only if the value is non-negative and its increase fits
 * in the commands still left; otherwise it keeps the old value without any error. LeftCommand is
 * recomputed on every read.
 */
using System;

namespace Game.Data
{
    /// <summary>
    /// 委任状对象
    /// </summary>
    [Serializable]
    public class Attorney
    {
        public Attorney(int totalCommand = 3)
        {
            _totalCommand = totalCommand;
            // Integer halves: a total of 3 gives farm 1, commerce 1, and leaves 1 unassigned;
            // _antiDisasterCommand keeps its default of 0.
            _farmCommand = _totalCommand / 2;
            _commercialCommand = _totalCommand / 2;
            _developmentCommand = 0;
        }

        private int _totalCommand;
        private int _farmCommand;
        private int _commercialCommand;
        private int _developmentCommand;
        private int _antiDisasterCommand;
        private bool _autoCure;
        private bool _autoStudy;
        private bool _autoRecruit;

        private void _adjustCommand(ref int adjustCommand, int adjustValue)
        {
            // The difference is the requested increase, so any decrease passes because LeftCommand
            // is never negative. With total 3, farm 1 and commerce 1, setting farm to 2 needs 1 ≤
            // 1 and succeeds, while setting it to 3 needs 2 and is ignored.
            if (adjustValue >= 0 && adjustValue - adjustCommand <= LeftCommand)
            {
                adjustCommand = adjustValue;
            }
        }

        //奏折总数
        public int TotalCommand
        {
            get { return _totalCommand; }
            //在年初的时候会进行设置，不用做任何逻辑检查
            set { _totalCommand = value; }
        }

        /// <summary>
        /// 农田开垦派遣奏折数
        /// </summary>
        public int FarmCommand
        {
            get { return _farmCommand; }
            set
            {
                _adjustCommand(ref _farmCommand, value);
            }
        }

        /// <summary>
        /// 商业开垦派遣奏折数
        /// </summary>
        public int CommerialCommand
        {
            get { return _commercialCommand; }
            set
            {
                _adjustCommand(ref _commercialCommand, value);
            }
        }

        /// <summary>
        /// 技术开发派遣奏折数
        /// </summary>
        public int DevelopmentCommand
        {
            get { return _developmentCommand; }
            set
            {
                _adjustCommand(ref _developmentCommand, value);
            }
        }

        /// <summary>
        /// 防灾治疗
        /// </summary>
        public int AntiDisasterCommand
        {
            get { return _antiDisasterCommand; }
            set
            {
                _adjustCommand(ref _antiDisasterCommand, value);
            }
        }

        /// <summary>
        /// 剩余的奏折
        /// </summary>
        public int LeftCommand
        {
            // The clamp means that when the total is lowered below the allocated sum, this reads 0
            // instead of a negative number.
            get { return GameMath.Clamp(TotalCommand - FarmCommand - CommerialCommand - DevelopmentCommand - AntiDisasterCommand, 0, 99999); }
        }

        /// <summary>
        /// 是否自动治疗武将
        /// </summary>
        public bool AutoCure
        {
            get { return _autoCure; }
            set { _autoCure = value; }
        }

        /// <summary>
        /// 是否自动战法
        /// </summary>
        public bool AutoStudy
        {
            get { return _autoStudy; }
            set { _autoStudy = value; }
        }

        public bool AutoRecruit
        {
            get { return _autoRecruit; }
            set { _autoRecruit = value; }
        }

        //操作武将
        public short OperatorId { get; set; }

    }
}
