/*
 * Checks that Point.GetAroundPoints returns a diamond around the centre, listed row by row from
 * the top.
 */
using Game.Data;

public class ModelTests
{
    [Fact]
    public void AroundPointsRunUpLeftMidRightDown()
    {
        var c = new Point(5, 5);
        Assert.Equal(new[] { new Point(5, 4), new Point(4, 5), c, new Point(6, 5), new Point(5, 6) }, c.GetAroundPoints(1));
        var two = c.GetAroundPoints(2);
        // At radius 2 the rows hold 1, 3, 5, 3 and 1 points, which makes 13.
        Assert.Equal(13, two.Length);
        Assert.Equal(new Point(5, 3), two[0]);
        // The first two rows take indexes 0 to 3, so index 4 is the left end of the middle row, at
        // x = 5 - 2.
        Assert.Equal(new Point(3, 5), two[4]);
        Assert.Equal(new Point(5, 7), two[12]);
    }
}
