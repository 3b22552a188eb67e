/*
 * Checks two server-side lookups. Bot client layers built from the shared templates can share one
 * read-only terrain, path finder and area generator per scene, or each get their own writable
 * copies. Which happens depends on the static XmdsZoneServerFactory.ClientSaveMemory flag, so the
 * first test flips it and sets it back to true at the end. The second test reads per-level skill
 * values from the data root and gets 0 for an unknown skill or level.
 */
using CommonAI.Zone;
using CommonAI.Zone.ZoneEditor;
using CommonAI.ZoneClient;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.XmdsSkillTemplate;
using Xunit;

namespace XmdsCommonServer.Tests
{
    public class BotLayerSkillConfigTests
    {
        /// <summary>
        /// Both the scene ID and its zone template ID are set to sceneID, so 9151 and 9152 load
        /// different scenes.
        /// </summary>
        private static ZoneLayer EnterBot(int sceneID)
        {
            var layer = Zone.Factory.CreateClientZoneLayer(new EditorTemplates(Zone.DataRoot, Zone.Templates), null);
            var data = new SceneData { ID = sceneID, ZoneData = new ZoneInfo { TemplateID = sceneID } };
            layer.EnterScene(new ClientEnterScene { Data = data });
            return layer;
        }

        [Fact]
        public void BotLayersOfOneSceneShareReadOnlyTerrainUntilSavingMemoryIsTurnedOff()
        {
            try
            {
                XmdsZoneServerFactory.ClientSaveMemory = true;
                var a = EnterBot(9151);
                var b = EnterBot(9151);
                Assert.True(a.IsShareTerrain && a.IsIgnoreTerrainTouch);
                Assert.Same(a.Terrain, b.Terrain);
                Assert.Same(a.PathFinder, b.PathFinder);
                Assert.Same(a.AreaGenerator, b.AreaGenerator);
                // The shared terrain keeps its own data array, not the layer's source.
                Assert.NotSame(a.TerrainSrc, a.Terrain.Data);
                Assert.NotSame(a.Terrain, EnterBot(9152).Terrain);
                // A shared terrain refuses writes, so a write through one bot never reaches
                // another: b still reads 0.
                Assert.False(a.Terrain.SetValue(1, 1, 1));
                Assert.Equal(0, b.Terrain.GetValue(1, 1));
                // Disposing a sharing layer leaves the terrain in place for the other layers of
                // the scene, while a layer with its own copy drops terrain and path finder on
                // Dispose, as c shows.
                a.Dispose();
                Assert.NotNull(a.Terrain);

                XmdsZoneServerFactory.ClientSaveMemory = false;
                var c = EnterBot(9151);
                Assert.False(c.IsShareTerrain);
                Assert.NotSame(b.Terrain, c.Terrain);
                Assert.NotSame(b.PathFinder, c.PathFinder);
                Assert.True(c.Terrain.SetValue(1, 1, 1));
                c.Dispose();
                Assert.Null(c.Terrain);
                Assert.Null(c.PathFinder);
            }
            finally
            {
                // The flag is static, so it is reset even when an assertion fails.
                XmdsZoneServerFactory.ClientSaveMemory = true;
            }
        }

        [Fact]
        public void SkillConfigGivesTheQuotedValueOfEachLevelAndZeroWhenMissing()
        {
            XmdsSkillDataMgr.Init(Zone.DataRoot);
            var mgr = XmdsSkillDataMgr.Instance;
            Assert.Equal(100, mgr.GetXmdsSkillData(9999901, 1));
            Assert.Equal(250, mgr.GetXmdsSkillData(9999902, 2));
            Assert.Equal(350, mgr.GetXmdsSkillData(9999902, 3));
            // Level 4 of skill 9999902 and skill 12345 have no value, and both give 0.
            Assert.Equal(0, mgr.GetXmdsSkillData(9999902, 4));
            Assert.Equal(0, mgr.GetXmdsSkillData(12345, 1));
        }
    }
}
