/*
 * Loads the game's data tables as a Unity coroutine and then answers cost and info lookups from
 * them. Init downloads an encrypted version list, and for each table entry it either reuses a
 * local file whose MD5 matches or downloads a fresh copy. It decodes each one into a FlatBuffers
 * ByteBuffer, then builds the Reader and GenerateData that the lookup methods use. Callers should
 * poll State until it reaches END or FAIL before using Reader or GenData. Two quest caches,
 * questRef and questReferenceItems, are filled lazily and kept for the life of the singleton.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using DG.Tweening;

using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

using System.Linq;

using Google.FlatBuffers;
using TBL;
using Core.Utils;

using Table.Ganerate.Quest;

using Core.BigInt;

namespace Table
{
	public class Manager : Singleton<Manager>
	{
		/// <summary>
		/// Sets up the AES key pair used by every decrypt call, and makes sure the TBL folder
		/// exists under persistentDataPath before any download.
		/// </summary>
		public Manager()
		{
			// Init Aes128
			AesInfo = new Aes128Info("YOUR_AES128_KEY", "YOUR_AES128_IV");

			// CreateDirectories
			tblDir = Application.persistentDataPath + Path.DirectorySeparatorChar + "TBL";
			if (!Directory.Exists(tblDir)) {
				Directory.CreateDirectory(tblDir); 
			}
		}

		/// <summary>
		/// Progresses VERSION, READY, TBL, END while Init runs; it becomes FAIL on any error.
		/// </summary>
		protected App.Enum.TABLE_LOAD state = App.Enum.TABLE_LOAD.VERSION;
		protected Aes128Info AesInfo;
	
		public App.Enum.TABLE_LOAD State {
			get { return state; } 	
		}

		protected Reader reader = null;
		protected string tblDir;
		protected GenerateData genData = null;
		protected int reqFiles = 0;
		public GenerateData GenData{
			get {return genData;}
		}
		public Reader Reader{
			get{return reader;}
		}

		public delegate void OnWWWRecv(object sender, string body);

		/// <summary>
		/// On success, each entry in the decoded version list gets its local path and its buf set
		/// before the Reader is built from that list.
		/// </summary>
		public IEnumerator Init()
		{
			string _error = null;
			state = App.Enum.TABLE_LOAD.VERSION;

			// [Download] Version 데이터 복호화(수신받은 데이터를 저장하지 않고 바로 사용한다)
			string http = string.Format("{0}/{1}/bin/{2}", Global.Info.CDN, Global.Info.Branch, Global.Info.Language);
			string url = string.Format("{0}/Version.{1}.bin", http, Global.Info.TableVersion);

			WWW www = new WWW(url);
			// Yields the WWW object until it finishes, so the download spreads over frames.
			while(!www.isDone) {
				yield return www;
			}
			if(!string.IsNullOrEmpty(www.error)) {
				_error = string.Format("TBL.Init. URL:{0}, Error:{1}", url, www.error);
			}
			else {
				// The version list is decrypted in memory and never written to disk.
				string decrypt = Singleton<Aes128>.Inst.DecryptText(www.text, AesInfo.Key, AesInfo.IV);
				TBL.Version decoded = NJson.Decode<TBL.Version>(decrypt);
				yield return null;
				state = App.Enum.TABLE_LOAD.READY;

				// [Local File] 버전.태이블 복호화
				List<string> argv = new List<string>();
				argv.Add(Application.persistentDataPath);
				argv.Add("TBL");
				argv.Add(Global.Info.Language);
				string sep = string.Format("{0}", Path.DirectorySeparatorChar);
				// Builds persistentDataPath/TBL/<Language>, so each language keeps its own table
				// files.
				string prefix = string.Join(sep, argv.ToArray());
				if(!Directory.Exists(prefix)) {
					try {
						AppLogger.Debug ("TBL.Init.CreateDirectory. {0}", prefix);
						Directory.CreateDirectory(prefix);
					} catch (Exception e) {
						_error = e.Message;
					}
				}
				if(_error != null) {
					AppLogger.Error(_error);
					state = App.Enum.TABLE_LOAD.FAIL;
					yield break;
				}
				float t1 = Time.realtimeSinceStartup;
				var it = decoded.GetEnumerator();
				while(it.MoveNext())
				{
					var pair = it.Current;
					var detail = pair.Value;
					// A file name carries both key and version, e.g. Item.3.tbl, so a new version
					// never reuses an older file.
					var target = string.Format("{0}{1}{2}.{3}.tbl", prefix, Path.DirectorySeparatorChar, pair.Key, detail.version);
					pair.Value.local = target;

					if(File.Exists(target))
					{
						var body = File.ReadAllText(target);
						// A matching hash lets the cached file be decoded without a download; a
						// mismatch or missing file falls through to the download below.
						if(this.MD5Hash(body) == detail.md2)
						{
							pair.Value.buf = this.ReadTBL(target);
							yield return null;
							continue;
						}
					}

					url = string.Format("{0}/{1}.{2}.bin", http, pair.Key, detail.version);

					www = new WWW(url);
					while(!www.isDone) {
						yield return www;
					}

					try {
						if(!string.IsNullOrEmpty(www.error)) {
							_error = string.Format("TBL.Init. URL:{0}, Error:{1}", url, www.error);
							// Stops the loop at the first failed download; the check after the
							// loop then sets FAIL.
							break;
						}
						if(File.Exists(target)) {
							File.Delete(target);
						}
						// The downloaded body is stored still encrypted, so the next launch can
						// hash it against md2.
						File.WriteAllText(target, www.text);
						
						pair.Value.buf = this.ReadTBL(target);
						string md1 = this.MD5Hash(pair.Value.buf.ToSizedArray());
						// Logs the hash of the decoded bytes next to the expected md1.
						Debug.LogFormat("TBL.URL.Get:{0}({1}/{2})", url, md1, detail.md1);
					}
					catch(Exception e) {
						AppLogger.Error("TBL.Get.URL:{0}, Targer:{1}, Ex:{2}", url, target, e.Message);
						_error = e.Message;
						break;
					}
					// Short pause between downloads.
					yield return new WaitForSeconds(0.01f);
				}
				if(_error != null) {
					AppLogger.Error(_error);
					state = App.Enum.TABLE_LOAD.FAIL;
					yield break;
				}
				it.Dispose();
				Debug.LogFormat("Reader. t1:{0:F}", Time.realtimeSinceStartup - t1);
				state = App.Enum.TABLE_LOAD.TBL;
				yield return null;
				// The Reader is created only after every entry has its buffer. GenerateData
				// depends on it, so this order must hold.
				reader = new Reader(decoded);
				genData = new GenerateData(reader);
				state = App.Enum.TABLE_LOAD.END;
				// 사용하지 않는 테이블은 삭제한다
				removeUnusedTbl(prefix, decoded);
			}

			// Reached when the version list download itself failed.
			if(_error != null) {
				AppLogger.Error(_error);
				state = App.Enum.TABLE_LOAD.FAIL;
			}
		}

		/// <summary>
		/// string.(decode)
		/// </summary>
		protected ByteBuffer ReadTBL(string path) {
			// The steps must run in this order: AES decrypt, zlib unzip, Base64 decode, then wrap
			// as a FlatBuffers ByteBuffer.
			var body = File.ReadAllText(path);
			var a = Singleton<Aes128>.Inst.DecryptText (body, AesInfo.Key, AesInfo.IV);
			var b = Zlib.UnZip (a);
			var c = Convert.FromBase64String(b);
			return new ByteBuffer(c);
		}

		/// <summary>
		/// string.(decode)
		/// </summary>
		public string parseFromText(string body, long size = 1024) {
			// Uses a different DecryptText overload and stops after unzipping, so it returns text
			// rather than a ByteBuffer.
			var b = Singleton<Aes128>.Inst.DecryptText (body, String.Empty);
			var e = Zlib.UnZip (b);
			return e;
		}
		
		/// <summary>
		/// MD5 해시값
		/// </summary>
		private String MD5Hash(String input) {
			// Produces a 32-character lowercase hex digest of the UTF-8 bytes of the text.
			StringBuilder sb = new StringBuilder();
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] hashs = md5.ComputeHash(new UTF8Encoding().GetBytes(input));
			for (int i = 0; i < hashs.Length; i++){
			    sb.Append(hashs[i].ToString("x2"));
			}
			return sb.ToString();
		}
		/// <summary>
		/// Same digest format as the string overload, but taken directly over raw bytes.
		/// </summary>
		private String MD5Hash(byte[] input) {
			StringBuilder sb = new StringBuilder();
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] hashs = md5.ComputeHash(input);
			for (int i = 0; i < hashs.Length; i++){
			    sb.Append(hashs[i].ToString("x2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// 서버상에서 사라진 TBL은 로컬에서도 삭제한다
		/// </summary>
		private void removeUnusedTbl(string tblDir, TBL.Version version) {
			// Any exception is swallowed, so a cleanup failure never affects a load that has
			// finished.
			try {
				List<string> whitelist = new List<string>();
				foreach(var iter in version) {
					// Whitelists names without the .tbl extension, e.g. Item.3, so Item.2.tbl is
					// deleted once version 3 is current.
					whitelist.Add(Path.GetFileNameWithoutExtension(iter.Value.local));
				}
				DirectoryInfo dir = new DirectoryInfo(tblDir);
				FileInfo[] files = dir.GetFiles();
				foreach(var iter in files) {
					var pName = Path.GetFileNameWithoutExtension(iter.FullName);
					if(whitelist.Find(x => x.Equals(pName)) == null) {
						Debug.LogFormat("removeUnusedTbl. file:{0}", pName);
						iter.Delete();
					}
				}
			} catch (Exception) {
			}
		}
		
		/// <summary>
		/// Caches a quest item per level from the QuestRef row, converting its cost fields to
		/// BigInteger. It shares questRef with SetQuestReferenceItem.
		/// </summary>
		private Table.Ganerate.Quest.Item GetQuestRef(int lvl)
		{
			if(!questRef.ContainsKey(lvl))
			{
				var q = new Table.Ganerate.Quest.Item();
				var refData = this.Reader.QuestRef[lvl];
				q.lvl = lvl;
				q.lvlUpCost = (BigInteger)refData.LvlUpCost;
				q.questCost = (BigInteger)refData.QuestCost;
				questRef[lvl] = q;
			}
			return questRef[lvl];
		}

		public class QuestReferenceItem
		{
			public string questCost;
			public string lvlUpCost;
		}

		Dictionary<int, Table.Ganerate.Quest.Item> questRef = new Dictionary<int, Table.Ganerate.Quest.Item>();
		Dictionary<int, QuestReferenceItem> questReferenceItems = new Dictionary<int, QuestReferenceItem>();


		/// <summary>
		/// Caches the raw string costs per level in questReferenceItems, separate from the
		/// BigInteger cache.
		/// </summary>
		private QuestReferenceItem GetQuestReferenceItem(int lv)
		{
			if(!questReferenceItems.ContainsKey(lv))
			{
				var questReferenceData = Reader.QuestRef[lv];
				var item = new QuestReferenceItem{
					lvlUpCost = questReferenceData.LvlUpCost,
					questCost = questReferenceData.QuestCost,
				};
				questReferenceItems.Add(lv,item);
			}

			return questReferenceItems[lv];

		}

		private void CalculateQuestReferenceData(int curLv)
		{
			int startLv;
			int endLv;

			// Picks the last quest table, in enumeration order, whose JumpLvl is at or below
			// curLv.
			var startQuestTable = Manager.Inst.GenData.QuestTableReference.Where(i => i.Value.JumpLvl <= curLv).LastOrDefault().Value;

			startLv = startQuestTable.JumpLvl;
			var nextQuestTableId = startQuestTable.ID + 1;
			// If no next quest table exists, the range ends at curLv. Otherwise it ends at the
			// next table's JumpLvl, e.g. start JumpLvl 10 and next JumpLvl 20 computes levels 10
			// through 20.
			endLv = curLv;

			TBL.Data.CQuest endQuestTable = default(TBL.Data.CQuest);
			if (Manager.Inst.Reader.Quest.ContainsKey (nextQuestTableId)) {
				endQuestTable = Manager.Inst.Reader.Quest [nextQuestTableId];
				endLv = endQuestTable.JumpLvl;
			}

			BigInteger prevPlusCost = 1;

			for(int i=startLv; i<=endLv; i++)
			{
				// Each level's returned reward becomes prevPlusCost for the next level, so the
				// levels must be computed in ascending order.
				var result = SetQuestReferenceItem(prevPlusCost,i,startQuestTable,i==startLv,endQuestTable,i==endLv);
				prevPlusCost = result;
			}
		}

		private BigInteger SetQuestReferenceItem(BigInteger prevPlusCost, int lvl,TBL.Data.CQuest startQuest, bool isStartLv, TBL.Data.CQuest endQuest,bool isEndLv)
		{
			var item = new Table.Ganerate.Quest.Item();

			var addQuestReward = BigInteger.Zero;
			var lvlUpNeedCost = BigInteger.Zero;
			var questCost = BigInteger.Zero;
			var cost = BigInteger.Zero;

			// 시작 레벨이거나 끝레벨인 경우
			TBL.Data.CQuest curQuest = startQuest;
			// Parsed as isStartLv || (isEndLv && endQuest has data). Boundary levels take their
			// cost directly from the table: reward = questCost * Par1 * (1 + Par2), using the end
			// table at the end level.
			if (isStartLv || isEndLv && endQuest.ByteBuffer != null) {
				if(isEndLv && endQuest.ByteBuffer != null)
					curQuest = endQuest;
				
				// 퀘스트 코스트
				questCost = new BigInteger (curQuest.CurrentLevelCost);
				addQuestReward = questCost * curQuest.Par1 * (1 + curQuest.Par2);
			}
			else {
				// A missing previous-level entry leaves questCost at zero.
				if(questRef.ContainsKey(lvl-1))
				{
					questCost = questRef[lvl-1].questCost;
				}
				// Other levels grow from the previous reward, e.g. prevPlusCost 100 and Par2 2
				// give a reward of 100 + 200 = 300, which is added to the previous cost.
				var addQuestCost = prevPlusCost * curQuest.Par2;
				// lvlUp이 퀘스트 리워드 이므로 
				addQuestReward = prevPlusCost + addQuestCost;

				questCost += addQuestReward.Round();
			}

			cost = questCost;

			var lvlUp = (questCost * curQuest.CharCostRatio).Round();

			item.lvl = lvl;
			item.lvlUpCost = lvlUp;
			item.questCost = cost;
			item.questReward = (addQuestReward * curQuest.Reward).Round();
			item.coolTime = curQuest.QuestCooltime;

			// The end level is not cached here; it is the start level of the next quest table's
			// range.
			if(!questRef.ContainsKey(lvl) && !isEndLv)
				questRef.Add(lvl,item);

			// 시작 레벨이 아닌 맨 처음 레벨에서 캐시에 저장한 가격을 덮어준다
			if(questRef.ContainsKey(lvl-1) && lvl != 2 && !isStartLv)
			{
				questRef[lvl-1].questCost = cost;
				questRef[lvl-1].lvlUpCost = lvlUp;
			}
			

			return addQuestReward;

		}

		public string GetNeedCharLvlUpCost(int lvl)
		{
			// Returns the string LvlUpCost of the QuestRef row through the cache.
			return this.GetQuestReferenceItem(lvl).lvlUpCost;
		}

		public string GetNeedHelperLvlUpCost(int lvl)
		{
			// Returns the string QuestCost of the QuestRef row through the cache.
			return this.GetQuestReferenceItem(lvl).questCost;
		}

		public BigInteger GetGradeCost(int grade) {
			// Returns -1 for a grade missing from the Reborn table.
			if(!Reader.Reborn.ContainsKey(grade))
				return -1;
			return Reader.Reborn[grade].Cost;
		}

		public TBL.Data.CCharacter GetCharacterInfo (int charIdx)
		{
			return this.Reader.Character[charIdx];
		}

		public TBL.Data.CActive GetSkillInfo (int skillIdx)
		{
			return this.Reader.Active[skillIdx];
		}
	
		public BigInteger GetActiveUpCost (int idx, int level)
		{
			var skillInfo = this.Reader.Active[idx];
			// Returns -1 once level reaches MaxLevel - StartGrade, e.g. MaxLevel 10 and StartGrade
			// 2 give -1 from level 8.
			int maxLv = skillInfo.MaxLevel - skillInfo.StartGrade;
			if(level >= maxLv)
				return -1;
			int idx2 = skillInfo.StartPrice + level;
			// Clamps the row index to at least 1. PriceGroup is 1-based, hence the -1 for the Cost
			// column.
			idx2 = idx2 < 1 ? 1 : idx2 ;

			return this.Reader.SkillLvUp[idx2].Cost(skillInfo.PriceGroup - 1);	
		}

		public BigInteger GetPassiveUpCost (int idx, int level)
		{
			var skillInfo  = this.Reader.Passive[idx];
			// A StartGrade of -1 counts as 0 here; the row index is not clamped, unlike the active
			// skill case.
			int grade = skillInfo.StartGrade == -1 ? 0 : skillInfo.StartGrade;
			int maxLv = skillInfo.MaxLevel - grade;
			if(level >= maxLv)
				return -1;
			int idx2 = skillInfo.StartPrice + level;
			
			return this.Reader.SkillLvUp[idx2].Cost(skillInfo.PriceGroup - 1);	
		}

		public BigInteger GetStandbyUpCost (int idx, int level)
		{

			var skillInfo = this.Reader.Standby[idx];
			// StartGrade is used as is, with no -1 handling or index clamp.
			int grade = skillInfo.StartGrade;
			int maxLv = skillInfo.MaxLevel - grade;

			if(level >= maxLv)
				return -1;

			int idx2 = skillInfo.StartPrice + level;

			return this.Reader.SkillLvUp[idx2].Cost(skillInfo.PriceGroup - 1);	
		}

		public double GetQuestCoolTime(int lvl)
		{
			// Reads straight from the QuestRef row with no cache.
			return this.Reader.QuestRef[lvl].CoolTime;
		}

		public BigInteger GetQuestReward(int lvl)
		{

			return this.Reader.QuestRef[lvl].QuestReward;
		}
	}
}
