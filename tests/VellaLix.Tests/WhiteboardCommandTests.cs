/*
 * Checks the JSON that DrawLineRequestData writes for a three-point line: colour and width only on
 * the first point, bare coordinates in between, and width 0 on the last point.
 */
using System.Collections.Generic;
using System.Windows;
using VellaLix.Module.WebSocket;
using Xunit;

namespace VellaLix.Tests
{
    public class WhiteboardCommandTests
    {
        [Fact]
        public void DrawLineRequestCarriesColourOnFirstPointAndEndsWithZeroWidth()
        {
            var points = new List<Point> { new Point(1, 2), new Point(3, 4), new Point(5, 6) };
            string json = new DrawLineRequestData(points, true, "#ff0000", 3).ToJsonString();
            Assert.Equal("{\"type\":1,\"p\":[{\"x\":1,\"y\":2,\"c\":\"#ff0000\",\"w\":3},{\"x\":3,\"y\":4},{\"x\":5,\"y\":6,\"w\":0}]}", json);
        }
    }
}
