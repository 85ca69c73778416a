using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Game.Data;

public class ModelTests
{
    // Id, name, sex, avatar, city, status, start year, start method, related id, stamina, force,
    // intelligence, morality, loyal, army, level, experience, activity, form, army type,
    // adaptions, weapon, armor, skills, special mark, comment.
    static readonly string[] Row = "7\t甲\t1\t0\t3\t1\t190\t0\t0\t80\t75\t60\t70\t90\t500\t2\t100\t30\t0\t1\t[1,3]\t2\t4\t[10]\tS;:F+1\t评语".Split('\t');

    [Fact]
    public void ASavedGeneralKeepsItsValuesAndTakesBackWhatTheSaveLacks()
    {
        var general = new General(Row);
        Assert.Equal(new[] { EquipmentType.Sword, EquipmentType.Spear }, general.EquipmentAdaptions);
        Assert.Equal(80, general.CurrentStamina);
        general.Force = 99;
        general.Status = GeneralStatus.Dead;

        var stream = new MemoryStream();
        new BinaryFormatter().Serialize(stream, general);
        stream.Position = 0;
        var loaded = (General)new BinaryFormatter().Deserialize(stream);
        Assert.Null(loaded.SpecialMark);
        loaded.Populate(Row);

        Assert.Equal(99, loaded.Force);
        Assert.Equal(GeneralStatus.Dead, loaded.Status);
        Assert.Equal((short)3, loaded.CityId);
        Assert.Equal("S;:F+1", loaded.SpecialMark);
        Assert.True(loaded.IsSpecial);
        Assert.Equal("评语", loaded.Comment);

        loaded.Reset(12);
        Assert.Equal(75, loaded.Force);
        Assert.Equal(GeneralStatus.Dead, loaded.Status);
    }

    [Fact]
    public void PointsAreValuesWithStepDistanceAndSquareRange()
    {
        var a = new Point(2, 3);
        Assert.Equal(new Point(3, 1), a + Point.Right + Point.Up * 2);
        Assert.Equal(new Point(1, 1), new Point(3, 4) - a);
        Assert.True(a == new Point(2, 3));
        Assert.False(a == null);
        Assert.Contains(new Point(2, 3), new System.Collections.Generic.HashSet<Point> { a });
        Assert.Equal(3, Point.Distance(a, new Point(3, 1)));
        Assert.Equal(2, Point.Range(a, new Point(3, 1)));
        Assert.Equal(new Point(3, 2), Point.Center(a, new Point(4, 1)));
    }

    [Fact]
    public void AroundPointsRunUpLeftMidRightDown()
    {
        var c = new Point(5, 5);
        Assert.Equal(new[] { new Point(5, 4), new Point(4, 5), c, new Point(6, 5), new Point(5, 6) }, c.GetAroundPoints(1));
        var two = c.GetAroundPoints(2);
        Assert.Equal(13, two.Length);
        Assert.Equal(new Point(5, 3), two[0]);
        Assert.Equal(new Point(3, 5), two[4]);
        Assert.Equal(new Point(5, 7), two[12]);
    }
}
