// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    /// <summary>
    /// Scene kinds, ordered: field and PvP scenes, then dungeons (from DUNGEON), then player
    /// rooms and copies (from SCENE_TYPE_PLAYER_ROOM).
    /// </summary>
    public enum SceneType
    {
        PVP = 1,
        ARENA,
        TwoPvp,
        Multiple,
        GuildMatch,
        GuildWar,
        SoloSingle,

        DUNGEON = 20,
        DUNGEON_STORY,
        DUNGEON_BOSS,
        DUNGEON_ELITE,
        VIPDUNGEON,
        TEAM_DUNGEON,
        GUILD_DUNGEON,
        Dungeon4,
        TOWER,
        Abyss,
        PVE_PET,
        PVE_KINGUAR,
        GODANGER,
        MOBA,
        TREASURE,
        WORLD_BOSS,
        GUILD_BOSS,
        ACTIVITY,

        SCENE_TYPE_PLAYER_ROOM = 50,
        COPY_SINGLE,
        COPY_MUTILPLAYER,
        COPY_MUTILPLAYER_SINGLE,
        COPY_SINGLE_HAS_SKILL_CUMTOMER_COUNT,
        COPY_MUTILPLAYER_HAS_SKILL_CUMTOMER_COUNT,
        COPY_MUTILPLAYER_REVIVAL,
        COPY_MUTILPLAYER_BASE,
        COPY_MUTILPLAYER_RECORD_TIME,
    }
}
