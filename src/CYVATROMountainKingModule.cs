/*
 * Keeps, for each game server id, a table of mountain king monster ids with their next refresh
 * time, shared statically across all callers. Init must run for a server id before the other calls
 * can find its table; it seeds one entry per id from XmdsDataMgr, each starting at time zero.
 * OnMonsterRefreshNotify overwrites stored times from a pushed list, and IsKingAlive looks a king
 * up through the zone's bound game server id.
 */
using System;
using System.Collections.Generic;
using CommonLang;
using CommonLang.Log;
using CommonAI.Zone.Instance;
using XmdsCommonServer.Plugin;

public class CYVATROMountainKingModule {
    protected static Logger log = LoggerFactory.GetLogger(typeof(CYVATROMountainKingModule).Name);

	//logic server id -> { monsterId : time }
	static HashMap<string, HashMap<int, MountainKingData>> mMountainKings = new HashMap<string, HashMap<int, MountainKingData>>();

	public class MountainKingData {
		/// <summary>
		/// Zero means the king is up; IsKingAlive reports any other value as not alive.
		/// </summary>
		public int nextRefreshTime;
	}

	public static void Init(string gameSrvId) {
        HashMap<int, MountainKingData> kings = mMountainKings.Get(gameSrvId);
		// A repeat call returns early, so times already received for that server are not reset to
		// zero.
		if (kings != null) {
            log.Warn("多次初始化山大王数据，跳过：" + gameSrvId);
			return;
		}
        kings = new HashMap<int, MountainKingData>();
        mMountainKings.Put(gameSrvId, kings);

        var monsters = XmdsDataMgr.GetInstance().GetMountainKings();
		foreach (int id in monsters) {
			kings.Put(id, new MountainKingData());
		}
        log.Warn("初始化山大王信息：" + gameSrvId + ", " + monsters.Count);
	}

	public class KingRefreshData {
		public int monsterId;
		public int nextRefreshTime;
		public KingRefreshData(int monsterId, int refreshTime) {
			this.monsterId = monsterId;
			this.nextRefreshTime = refreshTime;
		}
	}

	//刷新山大王时间
	public static void OnMonsterRefreshNotify(String gameSrvId, List<KingRefreshData> refreshList) {
		if (string.IsNullOrEmpty(gameSrvId)) {
			return;
		}
		if (refreshList.Count <= 0) {
			return;
		}
		// Updates for a server that was never initialised are logged in full and dropped.
		HashMap<int, MountainKingData> kings = mMountainKings.Get(gameSrvId);
		if (kings == null) {
			string refreshText = "";
			foreach (KingRefreshData data in refreshList) {
				refreshText += data.monsterId.ToString() + ", " + data.nextRefreshTime.ToString() + "; ";
			}
			log.Warn("IsKingAlive没有找到服务器数据：" + gameSrvId + ", " + refreshText);
			return;
		}
		// An unknown monster id is skipped; entries after it in the same list are still applied.
		foreach (KingRefreshData data in refreshList) {
			// Null entries are logged and skipped in the same way as unknown ids.
			MountainKingData king = data == null ? null : kings.Get(data.monsterId);
			if (data == null || king == null) {
				log.Warn("OnMonsterRefreshNotify找不到对应山大王：" + gameSrvId + ", " + data?.monsterId.ToString() + ", " + data?.nextRefreshTime.ToString());
				continue;
			}
			king.nextRefreshTime = data.nextRefreshTime;
		}

	}

	public static bool IsKingAlive(InstanceZone zone, int monsterId) {
		if (zone == null || monsterId <= 0) return false;

		string gameSrvId = zone.GetBindGameSrvID();
		HashMap<int, MountainKingData> kings = mMountainKings.Get(gameSrvId);
		if (kings == null) {
			log.Warn("IsKingAlive没有找到服务器数据：" + gameSrvId + ", " + zone.GetSceneID().ToString() + ", " +  monsterId.ToString());
			return false;
		}
		MountainKingData king = kings.Get(monsterId);
		if (king == null) {
			log.Warn("IsKingAlive找不到对应山大王：" + gameSrvId + ", " + zone.GetSceneID().ToString() + ", " + monsterId.ToString());
			return false;
		}
		// No clock comparison is made here: a non-zero time counts as not alive even if it is
		// already in the past, until a later notify writes zero.
		if (king.nextRefreshTime != 0) {
			return false;
		}
		return true;
	}
}
