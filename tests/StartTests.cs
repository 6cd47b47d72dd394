using System.Linq;
using Xunit;

public class StartTests
{
    [Fact]
    public void SearchOnTheStartWorldReportsItsPath()
    {
        using (var scene = new Scene())
        {
            scene.Execute("ChangeMethod 0");
            string report = string.Join("\n", scene.Execute("StartFindPath"));

            Assert.Contains("Search Method: WAStar", report);
            Assert.Contains("Path Length  : 4.24263", report);
            Assert.Contains("Expanded Node: ", report);
            Assert.Equal(4, scene.LineRenderer.Points.Length);
        }
    }
}
