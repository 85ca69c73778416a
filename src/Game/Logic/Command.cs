/*
 * Tracks one order being carried out from a city. It holds the order's step list, a step cursor,
 * and the targets, costs and outcome that the steps fill in as they run. Callers advance
 * CurrentStepIndex and read CurrentStep and Completed to drive the sequence.
 */
namespace Game.Logic
{
	using Data;

	public class Command
	{
		public Command(City city, GameOrder order)
		{
			NeedGeneralFilter = GeneralFilter.All;
			Order = order;
			CurrentCity = city;
			// Minus one means no step has begun, so CurrentStep reports None. Completed is false
			// at this point unless the order has zero steps, because Length - 1 is then also -1.
			CurrentStepIndex = -1;
			CurrentGeneral = city.GetLeader();
		}

		public GameOrder Order { get; set; }

		public int CurrentStepIndex { get; set; }

		public CommandStep CurrentStep
		{
			get
			{
				return CurrentStepIndex >= 0 && CurrentStepIndex < Order.CommandSteps.Length ? (CommandStep)Order.CommandSteps[CurrentStepIndex] : CommandStep.None;
			}
		}

		public bool Completed
		{
			get
			{
				return Order.CommandSteps.Length - 1 == CurrentStepIndex;
			}
		}

		public City CurrentCity { get; set; }

		public General CurrentGeneral { get; set; }

		public City TargetCity { get; set; }

		public General TargetGeneral { get; set; }

		public General[] TargetGenerals { get; set; }

		public GeneralFilter NeedGeneralFilter { get; set; }

		public Kingdom TargetKingdom { get; set; }

		public Equipment TargetEquipment { get; set; }

		public EquipmentType TargetEquipmentType { get; set; }

		public EquipmentExchangeMode ExchangeEquipment { get; set; }

		public int NeedGold { get; set; }

		public int NeedFood { get; set; }

		public int NeedTreasure { get; set; }

		public int NeedArmy { get; set; }

		public bool Performed { get; set; }

		public object Result { get; set; }

		public string Description { get; set; }

		public string ResultDescription { get; set; }
	}

}
