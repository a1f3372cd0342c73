/*
 * Checks two XNACommon pieces that need no graphics device. XNAMappyLoader reads a small binary
 * map the test writes and deletes around it, and GetZeroBasedTileIndex turns stored tiles into
 * zero-based ones with -1 for empty or off-map cells. XNAEngineTrail must drop its node after
 * repeated updates, read through reflection on its private mNodes list.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace XNACommon.Tests
{
    public class MapAndTrailTests
    {
        [Fact]
        public void MapTilesReadZeroBasedAndOffTheMapIsNoTile()
        {
            // A 2 x 1 map of one layer and one field: tiles 3 and 0 (empty), stored one-based.
            string lName = "map-test-" + Environment.ProcessId + ".map";
            // Load is given only the file name, so the file goes in the base directory; the
            // process id keeps parallel runs apart.
            string lPath = Path.Combine(AppContext.BaseDirectory, lName);
            using (BinaryWriter lWriter = new BinaryWriter(File.Create(lPath)))
            {
                foreach (int lnValue in new[] { 2, 1, 32, 32, 3, 0 })
                {
                    lWriter.Write(lnValue);
                }
            }
            try
            {
                XNAMappyLoader lMap = new XNAMappyLoader();
                lMap.Load(lName, 1, 1);

                Assert.True(lMap.IsInitialised());
                Assert.Equal(2, lMap.GetZeroBasedTileIndex(0, 0, 0));
                // A stored 0 is an empty cell and reads as -1, the same as cells off the map.
                Assert.Equal(-1, lMap.GetZeroBasedTileIndex(1, 0, 0));
                Assert.Equal(-1, lMap.GetZeroBasedTileIndex(2, 0, 0));
                Assert.Equal(-1, lMap.GetZeroBasedTileIndex(0, -1, 0));
            }
            finally
            {
                // Runs even when an assert fails, so no map file is left behind.
                File.Delete(lPath);
            }
        }

        [Fact]
        public void TrailNodesFadeAwayAtTheDefaultThreshold()
        {
            XNAEngineTrail lTrail = new XNAEngineTrail();
            lTrail.AddNode(Vector3.Zero);
            for (int i = 0; i < 100; i++)
            {
                // A new GameTime has zero elapsed time, so the node fades by update count, not by
                // time.
                lTrail.Update(new GameTime());
            }

            IList lNodes = (IList)typeof(XNAEngineTrail).GetField("mNodes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lTrail);
            Assert.Empty(lNodes);
        }
    }
}
