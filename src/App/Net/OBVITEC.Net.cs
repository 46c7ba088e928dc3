using System;
using System.Collections.Generic;
using App.Enum;
using Core.Utils;
using TBL.Data;
using UnityEngine;
using static Global;
using System.Linq;

namespace App.Net
{
    /// <summary>
    /// 길드
    /// </summary>
    public class Guild
    {		
		public long gid;									//길드 UID
		public string name;									//길드 이름
		public int joinType;								//가입 조건			0:F	1:T		2H: C
		public int minLv;									//가입 최소 레벨
		public int level;									//길드 레벨 		(리스트에서만 추가되는 예 라서 업데이트 필요)
		public string notice;								//길드 공지글
		public Joins joins;									//유저 리스트
		public StringMap<int> candy;						//길드의 전체 캔디 갯수
		public StringMap<Bell> bell;						//길드 기부 - 길드 내부 작업용
        public Emblem emblem;                               //길드 앰블럼 최신 보스 클리어 단계 에 따라 요보이 작업이 있다
        public string lastMid;                              //마지막 메세지 UUID
		public long points;									//길드 포인트 (ex. 5278632) value/1000 을 해줘서 나눠 봐야 한다.
        public Dictionary<string, StringMap<int>> candyMap; //유저별 캔디리스트 <UID, <CntNum> >
        public Dictionary<string, StringMap<int>> accumMap; //이번 시즌 유저별 캔디리스트 <UID, <CntNum> >
        public StringMap<OreChallenge> oreChallenge;        //길드원들 광석러시 챌린지 정보
        public int mimicJoinsSeason;						//신규 멤버 가입기간 시즌 1 : 시작, 2 : 운영중
        public int mimicJoins;								//신규 멤버 수	-1 : 종료

        /// <summary>
        /// 길드 유저 목록
        /// </summary>
        public class Joins : List<Join> 
		{
			/// <summary>
			/// 길드 유저 목록 정렬
			/// </summary>
			public void SortByLv(Guild parent) 
			{
				// An empty list is left as is; the code below reads this[0] as the first rank
				// seed.
				if(Count < 1) return;

				// Sorts by maxLv, highest first; the rank pass below depends on this order.
				Sort((x, y) => y.maxLv.CompareTo(x.maxLv));

				// Seeds the previous level with the top member's, so the first member keeps rank
				// 1.
				int lvVal = this[0].maxLv;
				int rank = 1;
				for(int i = 0; i < Count; ++i) 
				{
					Join join = this[i];

					// Competition ranking: equal maxLv shares a rank, and the next distinct level
					// takes its position. Levels 90, 90, 80 give ranks 1, 1, 3.
					if(join.maxLv != lvVal) rank = i + 1;
					lvVal = join.maxLv;

					// Rank is written before the candy check, so every member is ranked even when
					// candy data is absent.
					join.rank = rank;


                    // With no per-user candy map, this member's candy, accum and ore challenge
                    // index are left unchanged.
                    if (parent.candyMap == null) continue;

                    if (parent.candyMap.ContainsKey(join.uuid))
                        join.candy = parent.candyMap[join.uuid];

                    // accumMap is read without a null check; it is only reached once candyMap is
                    // non-null.
                    if (parent.accumMap.ContainsKey(join.uuid))
                        join.accum = parent.accumMap[join.uuid];

                    //광석러시
                    join.oreChallengeGoalIdx = 0;
                    if (parent.oreChallenge != null)
                    {
                        // Linear scan per member, stopping at the first entry whose uuid matches.
                        foreach (var d in parent.oreChallenge)
                        {
                            OreChallenge oreChallenge = d.Value;

                            if (join.uuid == oreChallenge.uuid)
                            {
                                join.oreChallengeGoalIdx = oreChallenge.goalIndex;
                                break;
                            }
                        }
                    }
                }

			}
        }

        /// <summary>
		/// 길드 유저
		/// </summary>
		public class Join 
		{
            public int rank;
            public string uuid;
			public string nick;
            public int grade;                       //등급
            public int partyLv;
            public int maxLv;
            public int stageRank;
            public int raidNum;                     //일일 출정 횟수
            public long raidDate;                   //일일 출정 횟수 갱신일
            public int oreChallengeGoalIdx;         //광석러시 챌린지 인덱스
           

            public StringMap<int> candy = new StringMap<int>();
            public StringMap<int> accum = new StringMap<int>();

            /// <summary>
            /// Daily raid count as seen by the client. It only counts on the same local calendar
            /// day as raidDate, and reads 0 on any other day.
            /// </summary>
            public int RaidNum
            {
                get
                {
                    DateTime nowDate = Utils.ToLocalTime();
                    DateTime upDate = Utils.ToLocalTime(raidDate);
                    // Date alone fixes the day; the Year and Month checks are implied by it.
                    if (nowDate.Year == upDate.Year && nowDate.Month == upDate.Month && nowDate.Date == upDate.Date)
                    {
                        return raidNum;
                    }
                    return 0;
                }
            }
		}

        /// <summary>
        /// Emblem
        /// </summary>
        public class Emblem
        {
            public int bg = 1;
            public int mark = 1;
            public int color = 1;
        }

        /// <summary>
        /// 시즌
        /// </summary>
        public class Season 
		{
			public int idx;								// @Column(name = "id", comment = "시즌 id") @Id private int id;
			public long begin;							// @Column(name = "st", comment = "시즌 시작 시간") private long st;
			public long end;							// @Column(name = "end", comment = "시즌 종료 시간") private long end;
			public long mimic;							// @Column(name = "mst", comment = "신규 멤버 모집 시작 시간") private long mst;
			public long next;							// @Column(name = "nst", comment = "다음 시즌 시작 시간 - 결투장 종료 시간") private long nst;
			public int state;							// @Column(name = "state", comment = "시즌 진행 상황 - @see GuildSeasonState") private int state;

        }

		/// <summary>
		/// 길드원들 기부
		/// </summary>
		public class Bell 
		{
			public string uuid;
			public int asset;
		}

        public class OreChallenge
        {
            public string uuid;
            public int goalIndex;
        }
    }

    /// <summary>
    /// 길드 레이드 기본 정보 
    /// </summary>
    public class RaidBoss
    {
        public int grade;                               //등급
        public int state;                               //보스상태			//보스상태	(1 : 도전 , 2 : 성공, 3 : 실패)
        public long openDate;                           //도전 시작날짜		//osd       (positive, not null)
        public string opener;                           //시작 uuid			//opi       (string)
        public StringMap<string> boss;                //boss체력			//boss       (string)
        public List<Join> joins;                        //도전 참여자 목록

        /// <summary>
        /// Battle
        /// </summary>
        public class Battle 
        {
            public string nick;                          //닉네임			//nick       (string, optional)
            public long ttl;                            //보급품 사용 효과				//ttl        (positive, optional)
        }

        /// <summary>
        /// 참여자 목록
        /// </summary>
        public class Join 
        {
            public string uuid;
            public int boss;
            public long lastJoin;
            public string damage;
            public StringMap<int> joins;
            public StringMap<int> standBy;
        }

    }


    /// <summary>
    /// PvPTicket
    /// </summary>
    public class PvPTicket : TicketBase
    {
        public PvPTicket() : base(CONTENT_PRICE_TYPE.PVP)
        {
        }
    }

    /// <summary>
    /// PvP
    /// </summary>
    public class PvP
    {
        public int league;
        public int points;
        public int win;
        public int lose;
        public int tie;
        public List<int> team = new List<int>();

        public void Set(PvP pvp)
        {
            league = pvp.league;
            // The team list is shared by reference with the source, not copied.
            team = pvp.team;
            points = pvp.points;
            win = pvp.win;
            lose = pvp.lose;
            tie = pvp.tie;
        }
    }

    /// <summary>
    /// 시나리오 스태이지 수정으로 랜덤 나오도록 하는 데이터 입니다. 바이바이
    /// </summary>
    public class StageReward
    {
        public int _m;      //미믹캔디
        public int _b;      //박스

        public int MimicCandy { get { return _m; } }
        public int BoxID { get { return _b; } }
    }

    /// <summary>
    /// EventItem
    /// </summary>
    public class EventItem
    {   
        public int idx;
        public long begin;
        public long end;
        public string notify;
        public int category; //카테고리 - 1:스테이지 이벤트 2:상점 이벤트 3:가챠 이벤트
        public int group; //그룹 1 - 특정상점 이벤트, 2 - 일일 할인 이벤트
        public int value; //이벤트 스테이지 idx
        public int image;
        public RewardList rewards; // 특정 단계별 보상
    }

    /// <summary>
    /// EventMap
    /// </summary>
    public class EventMap : StringMap<EventItem>
    {
        /// <summary>
        /// Returns 0 when no running event matches. With OptType 1, Opt scales the given price,
        /// e.g. price 1000 and Opt 0.7 give 700. Otherwise Opt is the price itself. Both round up.
        /// </summary>
        public int GetPrice(SHOP_EVENT type, int sub, int price)
        {
            var cEvent = GetEvent(type, sub);
            // GetEvent returns default(CEvent) when nothing matches; a null ByteBuffer is how that
            // case is told apart here.
            if (cEvent.ByteBuffer == null) return 0;
            if (cEvent.OptType == 1) return Mathf.CeilToInt(price * cEvent.Opt);
            else return Mathf.CeilToInt(cEvent.Opt);
        }

        /// <summary>
        /// Lists the table entries of all gacha events (category 3) that are running now and have a
        /// row in the event table.
        /// </summary>
        public List<CEvent> GetList()
        {
            List<CEvent> listEvents = new List<CEvent>();
            var itrItem = GetEnumerator();
            long now = Utils.Secs();

            while (itrItem.MoveNext())
            {
                var kvItem = itrItem.Current;

                // An event counts only while begin <= now <= end, both ends inclusive.
                if (now < kvItem.Value.begin || kvItem.Value.end < now) continue; //이벤트기간을 벗어나면 보상계산및 강제 리턴
                switch (kvItem.Value.category)
                {
                    case 3:
                        // 뽑기이벤트
                        if (!Singleton<Table.Manager>.Inst.Reader.Event.ContainsKey(kvItem.Value.value)) continue;
                        listEvents.Add(Singleton<Table.Manager>.Inst.Reader.Event[kvItem.Value.value]);
                        break;
                }

            }
            itrItem.Dispose();

            return listEvents;
        }

        /// <summary>
        /// First running gacha event whose table row matches both type and sub. Dictionary order
        /// decides which one wins if several match.
        /// </summary>
        public CEvent GetEvent(SHOP_EVENT type, int sub)
        {
            var itrItem = GetEnumerator();
            long now = Utils.Secs();

            while (itrItem.MoveNext())
            {
                var kvItem = itrItem.Current;

                if (now < kvItem.Value.begin || kvItem.Value.end < now) continue; //이벤트기간을 벗어나면 보상계산및 강제 리턴
                switch (kvItem.Value.category)
                {
                    case 3:
                        // 뽑기이벤트
                        if (!Singleton<Table.Manager>.Inst.Reader.Event.ContainsKey(kvItem.Value.value)) continue;
                        CEvent cEvent = Singleton<Table.Manager>.Inst.Reader.Event[kvItem.Value.value];
                        if (cEvent.TypeID != (int)type) continue;
                        if (cEvent.SubTypeID != sub) continue;
                        // The enumerator is disposed before the early return as well as after the
                        // loop.
                        itrItem.Dispose();
                        return cEvent;
                }

            }
            itrItem.Dispose();

            return default(CEvent);
        }

        /// <summary>
        /// 이벤트의 종료시간을 얻어오는 로직
        /// </summary>
        public long GetEventEndTime(SHOP_EVENT type, int sub)
        {
            var itrItem = GetEnumerator();
            long now = Utils.Secs();

            while (itrItem.MoveNext())
            {
                var kvItem = itrItem.Current;

                if (now < kvItem.Value.begin || kvItem.Value.end < now) continue; //이벤트기간을 벗어나면 보상계산및 강제 리턴
                switch (kvItem.Value.category)
                {
                    case 3:
                        // 뽑기이벤트
                        if (!Singleton<Table.Manager>.Inst.Reader.Event.ContainsKey(kvItem.Value.value)) continue;
                        CEvent cEvent = Singleton<Table.Manager>.Inst.Reader.Event[kvItem.Value.value];
                        if (cEvent.TypeID != (int)type) continue;
                        if (cEvent.SubTypeID != sub) continue;
                        itrItem.Dispose();
                        return kvItem.Value.end;
                }

            }
            itrItem.Dispose();
            return 0;
        }

        /// <summary>
        /// Running shop events (category 2) of the given group. Group 0 counts as group 1, so the
        /// default call also returns ungrouped events.
        /// </summary>
        public List<EventItem> GetIAPEvent(int group = 1)
        {
            List<EventItem> listShopEvents = new List<EventItem>();
            var itrItem = GetEnumerator();
            long now = Utils.Secs();

            while (itrItem.MoveNext())
            {
                var kvItem = itrItem.Current;
                if (kvItem.Value.category != 2) continue;
                if (now < kvItem.Value.begin || kvItem.Value.end < now) continue; //이벤트기간을 벗어나면 보상계산및 강제 리턴
                // A group-0 event is only included when group 1 is requested; for any other group
                // it falls to the check below and is dropped.
                if (kvItem.Value.group == 0 && group == 1)
                    listShopEvents.Add(kvItem.Value);
                else if (kvItem.Value.group != group) continue;
                else
                    listShopEvents.Add(kvItem.Value);
            }
            itrItem.Dispose();

            return listShopEvents;
        }
    }

    /// <summary>
    /// Sleep
    /// </summary>
    public class Sleep
    {
        public int state;
        public long begin;
        public long usedTimeMinute;
        public long resetDate;      //다음 리셋 정보가 UTC로 표출

        public void Set(Sleep data)
        {
            state = data.state;
            begin = data.begin;
            usedTimeMinute = data.usedTimeMinute;
            resetDate = data.resetDate;
        }

        public class Rewards : Dictionary<string, Dictionary<string,Reward>>
        {
        }

        public class Reward
        {
            public int b; //재화 타입
            public int c; //재화 갯수
        }
    }

    /// <summary>
    /// 덱
    /// </summary>
    public class Deck
    {
        public string name;
        public StringMap<int> items = new StringMap<int>();
        public StringMap<SavedPetInfo> _savedPets = new StringMap<SavedPetInfo>();
    }

    /// <summary>
    /// PetMap
    /// </summary>
    public class PetMap : StringMap<Pet>
    {
    }

    public class SavedPetInfo
    {
        public long _nPetId;
        public bool _bLeader;

        public SavedPetInfo() { }

        public SavedPetInfo(long nPetId, bool bLeader)
        {
            _nPetId = nPetId;
            _bLeader = bLeader;
        }
    }

    /// <summary>
    /// Pet
    /// </summary>
    public class Pet : Unit
    {	
        public long petId;		                            // UID	
		public List<PetPassive> passiveList;				//패시브
        public int preferredDealer;                         //육마루 별자리 시작시 지정한 알속성(알 속성보정 적용. 애니메이션적용을 위해 별도 필드로 적용)
        public bool equip;                                  // 장착?		
        public bool leader;			                        // 대표팻 여부
        public int birthPlanetIndex;                        //육마루 이벤트 출연 Index
        public int birthEggIndex;                           // 육마루 별자리의 몇번째 알인지?
        public bool isLock;

        public App.Data.Pet Tag { get { return (App.Data.Pet)_tag; } }

		public void SetLeader(bool flag) 
		{		
			leader = flag;
		}
		public void SetEquip(bool flag) 
		{		
			equip = flag;
		}		
    }

    /// <summary>
    /// PetPassive
    /// </summary>
    public class PetPassive
    {
        public int id;
        public float value;
        public bool baseSkill;
    }

    public class PetMileageMap : StringMap<PetMileage>
    {
    }


    public class PetMileage
    {
        public int planetIndex; //이벤트 행성 인덱스
        public int changeMileage; //누적으로 쌓이는 마일리지
        public int mileage; //가챠로 사용하는 마일리지
    }

    public class PlanetFuel : TicketBase
    {
        public PlanetFuel() : base(CONTENT_PRICE_TYPE.PLANET)
        {
        }
    }

    public class StartDash
    {
        public int step;
    }

    public class RankingReward
    {
        public string rankingDate;
        public int isReward;
        public int rewardBoxId;
    }

    public class MineTicket : TicketBase
    {
        public MineTicket() : base(CONTENT_PRICE_TYPE.MINE)
        { }
    }

    public class MineRevivalTicket : TicketBase
    {
        public MineRevivalTicket() : base(CONTENT_PRICE_TYPE.MINE_REVIVAL)
        { }
    }

    public class Mine
    {
        public int bestWaveRecord;
    }

    public class MineMember
    {
        public int idx;
        public int Level;
    }

    public class MineData
    {
        public int idx;
        public string gold;
        public int playTime;
        public List<MineMember> playList;
        public List<MineMember> holdList;
    }

    public class MineRanking
    {
        public int ranking;
        public int score;
        public Context context;

        public class Context
        {
            public string nick;
            public int idx;
            public int partyLv;
            public int playTime;
            public string guildName;
            public Guild.Emblem emblem;
            public List<MineMember> playList;
            public List<MineMember> holdList;

        }
    }
    public class AdFreeBoxOpenNum
    {
        public int type;
        public string date;
    }

    public class ActionLimitCount
    {
        public int type;
        public string date;
        public string count;
    }

    public class UserAlphabetEvent
    {
        public int eventIndex;
        public string count;
        public int rewardCount;
        public string exitDate;

        private List<int> countList = null;

        /// <summary>
        /// Parses count once and caches the list; later changes to count are not picked up. For
        /// "[1,2,3]" the result is 1, 2, 3.
        /// </summary>
        public List<int> getCountList()
        {
            if (countList == null)
            {
                countList = new List<int>();
                // A null count throws here. An empty string or "[]" gives an empty list.
                if (count.Length > 0)
                {
                    string cuString = count.Trim(new char[] { '[', ']' });
                    if (cuString.Length > 0)
                        countList = cuString.Split(',').Select(int.Parse).ToList();
                }
            }
            return countList;
        }
        public DateTime getEndDate()
        {
            // Parses with the current culture's date format; an unparsable exitDate throws.
            return System.Convert.ToDateTime(exitDate);
        }
        
    }
    /// <summary>
    /// StringMap
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class StringMap<T> : Dictionary<string, T>
	{
        /// <summary>
        /// Long keys map to their decimal string form, so map[5] and map["5"] are the same entry.
        /// </summary>
        public T this[long key]
        {
            get
            {
                string k = Convert.ToString(key);
                // A missing key throws KeyNotFoundException, as with the string indexer.
                return base[k];
            }
            set
            {
                string k = Convert.ToString(key);
                base[k] = value;
            }
        }

        public bool ContainsKey(long key)
        {
            string k = Convert.ToString(key);
            return base.ContainsKey(k);
        }

        /// <summary>
        /// Uses the indexer, so a duplicate key overwrites instead of throwing as Dictionary.Add
        /// would.
        /// </summary>
        public void Add(long idx, T data)
        {
            this[idx.ToString()] = data;
        }

        public void Remove(long idx)
        {
            Remove(idx.ToString());
        }
    }

    /// <summary>
    /// Maintenance
    /// </summary>
    public class Maintenance
    {
        public int flag;
        public Dictionary<string, string> langs;
        public List<string> adid;
    }

    /// <summary>
    /// 요청 베이스
    /// </summary>
    public class ReqBase
	{
		public long tid;						//트랜젝션 아이디
		public string api;						//API 이름
		/// <summary>
		/// Set only by subclasses. Login, reconnect and heartbeat set it to true.
		/// </summary>
		protected bool ignoreQueue = false;
		/// <summary>
		/// Client-side context kept with the request. It is protected, so it is not a public field
		/// like tid and api.
		/// </summary>
		protected object tags;

        /// <summary>
		/// 큐 무시 여부
		/// </summary>
		public bool IgnoreQueue 
		{
			get { return ignoreQueue; }
		}

		/// <summary>
		/// 태그 정보
		/// </summary>
		public object Tags 
		{
			get { return tags; }
		}
		
		/// <summary>
		/// 태그 설정
		/// </summary>
		public void SetTags(object tags) 
		{
			this.tags = tags;
		}
	}

	/// <summary>
	/// 응답 베이스
	/// </summary>
	public class AckBase : ReqBase
    {
		public string result;
        public StringMap<int> _achieve;

    }

    /// <summary>
    /// QueueProcess
    /// </summary>
    public class QueueProcess
    {
        /// <summary>
        /// QueueProcess Req
        /// </summary>
        public class Req : ReqBase
        {
            /// <summary>
            /// Batched requests sent together under a single "_queue_process" call.
            /// </summary>
            public List<ReqBase> pList = new List<ReqBase>();
            public Req()
            {
                api = "_queue_process";
            }
        }

        /// <summary>
        /// QueueProcess Ack
        /// </summary>
        public class Ack : AckBase
        {
            /// <summary>
            /// Per-request replies as strings keyed by string.
            /// </summary>
            public StringMap<string> pAck = new StringMap<string>();
        }
    }

    /// <summary>
    /// 클라이언트 로그인
    /// </summary>
    public class ClientLogin
    {
        /// <summary>
        /// 클라이언트 로그인 요청
        /// </summary>
        public class Req : ReqBase
        {
            public long market;
            public string appKey;
            public string model;
            public string deviceId;
            public string version;
            public string language;
			public string hashKey;
			public string userKey;	
			public string uuid;
            public string presto;

            public string accessKey = "YOUR_ACCESS_KEY";
            public string secretKey = "YOUR_SECRET_KEY";

            public Req()
            {
                api = "_client_login";
                // Login has to go out before any session exists, so it bypasses the queue.
                ignoreQueue = true;
            }
        }

        /// <summary>
        /// 클라이언트 로그인 응답
        /// </summary>
        public class Ack : AckBase
        {
            public string session;							// 세션 아이디, 세션이 만료되면 새로운 세션을 받아야한다
            public long uid;								// 디바이스 고유 아이디
            public string table;							// 테이블 버전, 이것으로 테이블 업데이트 여부를 체크한다.
            public string language;							// 언어
            public string cdn;								// CDN Base URL
            public long serverTime;							// 서버 시간 (밀리세컨 시간)
            public int agreement;			                //동의 상태
            public Dictionary<string, string> etc;  // 기타 정보
        }
    }

    /// <summary>
    /// 클라이언트 재접속
    /// </summary>
    public class ClientReconnect
    {
        /// <summary>
        /// 클라이언트 재접속 요청
        /// </summary>
        public class Req : ReqBase
        {
            public string session;
            public string presto;

            public Req()
            {
                api = "_client_reconnect";
                // Reconnect restores the session, so it bypasses the queue as well.
                ignoreQueue = true;
            }
        }

        /// <summary>
        /// 클라이언트 재접속 응답
        /// </summary>
        public class Ack : AckBase
        {
            public long serverTime;							// 서버 시간 (밀리세컨 시간)
        }
    }

    /// <summary>
    /// 클라이언트 하트 비트
    /// </summary>
    public class HeartBeat
    {
        /// <summary>
        /// 클라이언트 하트 비트 요청
        /// </summary>
        public class Req : ReqBase
        {
            public Req()
            {
                api = "_heart_beat";
                // The heartbeat runs periodically and bypasses the queue.
                ignoreQueue = true;
            }
        }

        /// <summary>
        /// 클라이언트 하트 비트 응답
        /// </summary>
        public class Ack : AckBase
        {
            public long serverTime;            // 서버 시간 (밀리세컨 시간)
            public int inbox;                       //미수령 유저 우편함 수
            public int eventVersion;                //이벤트 버전
            public bool guildGiftInboxCheck;        //길드선물 확인
        }
    }

    public class GameException
    {
        /// <summary>
        /// 클라이언트 게임 예외
        /// </summary>
        public class Req : ReqBase
        {
            public string condition;    // 예외 사유
            public string stack;        // 호출 스택
            public Req(string condition, string stackTrace)
            {
                api = "_game_exception";
                this.condition = condition;
                this.stack = stackTrace;
            }
        }
    }

    /// <summary>
    /// 디바이스 로그인
    /// </summary>
    public class DeviceLogin
    {
        /// <summary>
        /// 디바이스 로그인 요청
        /// </summary>
        public class Req : ReqBase
        {
            public string authKey;
            public int userType;
            public string userId;

            public class Desc
            {
                /// <summary>
                /// The values come from Unity SystemInfo when a Desc is built, that is, when a Req
                /// is constructed.
                /// </summary>
                public string model = SystemInfo.deviceModel;
                public string name = SystemInfo.deviceName;
                public string unique = SystemInfo.deviceUniqueIdentifier;
            }

            public Req()
            {
                api = "_device_login";
                // The device description is JSON-encoded and then AES-encrypted into authKey for
                // every new request.
                string json = NJson.Encode(new Desc());
                this.authKey = Singleton<Aes128>.Inst.EncryptText(json, "YOUR_ENCRYPTION_KEY");
            }
        }

        /// <summary>
        /// 디바이스 로그인 응답
        /// </summary>
        public class Ack : AckBase
        {
            public long uid;
            public string userKey;
        }
    }

    /// <summary>
    /// 유저 로그인
    /// </summary>
    public class UserLogin
    {
        /// <summary>
        /// 유저 로그인 요청
        /// </summary>
        public class Req : DeviceLogin.Req
        {
            public int authType;
            public string platformKey;
            public string userInfo;
            public long target;
            public int serverGroup = 1;

            public Req()
            {
                api = "_user_login";
            }
        }

        /// <summary>
        /// 유저 로그인 응답
        /// </summary>
        public class Ack : AckBase
        {
            public long uid;
            public string userKey;
        }
    }

    /// <summary>
    /// 본인 인증 정보 가져오기
    /// </summary>
    public class PlatformAuthGet
    {
        /// <summary>
        /// 본인 인증 정보 가져오기
        /// </summary>
        public class Req : ReqBase
        {
            public int authType;
            public string platformKey;

            public Req()
            {
                api = "_platform_auth_get";
            }
        }

        /// <summary>
        /// 본인 인증 정보 가져오기
        /// </summary>
        public class Ack : AckBase
        {
            public int authType;
            public long uid;
            public string nick;
            public int level;
        }
    }

    /// <summary>
    /// 본인 인증 연결
    /// </summary>
    public class PlatformAuthLink
    {
        /// <summary>
        /// 본인 인증 연결
        /// </summary>
        public class Req : ReqBase
        {
            public int authType;
            public string userId;
            public string userInfo;
            public int apply;
            public int job;

            public Req()
            {
                api = "_platform_auth_link";
            }
        }

        /// <summary>
        /// 본인 인증 연결
        /// </summary>
        public class Ack : AckBase
        {
            public long uid;
            public string nick;
            public int level;
        }
    }

    /// <summary>
    /// 빌링 기간제 골드 이벤트 연장정보
    /// </summary>
    public class getBilligPeriodBonusDate
    {
        /// <summary>
        /// 기간제 골드이벤트 연장 정보 가져오기 req
        /// </summary>
        public class Req : ReqBase
        {
            public Req()
            {
                api = "_getBilligPeriodBonusDate";
            }
        }

        /// <summary>
        /// 기간제 골드이벤트 연장 정보 가져오기 ack
        /// </summary>
        public class Ack : AckBase
        {
            public long goldFeverDate;
            public long goldFeverUpgradeDate;
            public long petFoodFeverDate;

        }
    }
    /// <summary>
    /// 본인 인증 해제
    /// </summary>
    public class PlatformAuthOut
    {
        /// <summary>
        /// 본인 인증 해제
        /// </summary>
        public class Req : ReqBase
        {
            public int authType;

            public Req()
            {
                api = "_platform_auth_out";
            }
        }

        /// <summary>
        /// 본인 인증 해제
        /// </summary>
        public class Ack : AckBase
        {
        }
    }

    /// <summary>
    /// 유효성 탈퇴
    /// </summary>
    public class Withdraw
    {
        /// <summary>
        /// 유효성 탈퇴 요청
        /// </summary>
        public class Req : ReqBase
        {
            public Req()
            {
                api = "_with_draw";
            }
        }

        /// <summary>
        /// 유효성 탈퇴 응답
        /// </summary>
        public class Ack : AckBase
        {

        }
    }
    
    /// <summary>
    /// 푸시 토큰 정보 업데이트
    /// </summary>
    public class PushKeySet
    {
        /// <summary>
        /// 푸시 토큰 정보 업데이트 요청
        /// </summary>
        public class Req : ReqBase
        {
            public string key;

            public Req(string key)
            {
                api = "_push_key_set";
                this.key = key;
            }
        }

        /// <summary>
        /// 푸시 토큰 정보 업데이트 응답
        /// </summary>
        public class Ack : AckBase
        {

        }
    }

    /// <summary>
    /// 계정 정보 정보 얻어오기
    /// </summary>
    public class AccountGet
    {
        /// <summary>
        /// 설정 얻어오기 요청
        /// </summary>
        public class Req : ReqBase
        {
            public string ADID = Info.ADID;

            public Req()
            {
                api = "_account_get";
            }
        }
        /// <summary>
        /// 설정 얻어오기 응답
        /// </summary>
        public class Ack : AckBase
        {
            /* BASE INFO */
            public Account account;
            public Guild.Season season;
        }
    }

    /// <summary>
    /// 옵션 정보 설정
    /// </summary>
    public class OptionSet
    {
        /// <summary>
        /// 옵션 정보 설정 요청
        /// </summary>
        public class Req : ReqBase
        {
            public Option option;

            public Req()
            {
                api = "_option_set";
            }
        }

        /// <summary>
        /// 옵션 정보 설정 응답
        /// </summary>
        public class Ack : AckBase
        {
        }
    }

    /// <summary>
    /// 이벤트 가져오기 - 이 API는 유저 데이터와 무관하다.
    /// </summary>
    public class EventGet
    {
        /// <summary>
        /// 이벤트 가져오기 요청
        /// </summary>
        public class Req : ReqBase
        {
            public Req()
            {
                api = "_event_get";
            }
        }

        /// <summary>
        /// 이벤트 가져오기 응답
        /// </summary>
        public class Ack : AckBase
        {
            public int version;				//이벤트 버전
            public EventMap events;				//이벤트 맵
        }
    }

    /// <summary>
    /// 이벤트 참여
    /// </summary>
    public class EventJoin
    {
        /// <summary>
        /// 이벤트 참여 요청
        /// </summary>
        public class Req : ReqBase
        {
            public Req()
            {
                api = "_event_join";
            }
        }

        /// <summary>
        /// 이벤트 참여 응답
        /// </summary>
        public class Ack : AckBase
        {
            public List<Item> items;				//이벤트 아이템
            public UserAlphabetEvent alphabetEvent;  //알파벳 이벤트
            public Attend attend;						//출석 이벤트
            public ACCOUNT_STATE accountState;			//계정 상태
            public bool accountStateRewarded;			//계정 보상 여부
            public ulong accountStateRewardKarma;		//계정 보상 카르마
        }

        public class Item
        {
            public int idx;				//이벤트 인덱스
            public long date;			//이벤트 시작 날짜
            public long value;			//이벤트별 추가 정보 - 미션, 튜토리얼, 저니, 트라이얼
            public int state;			//이벤트별 추가 정보 - 계정 상태 - 0:미수령 1:수령 -1:해당없음
            public int group;			//이벤트별 추가 정보 - 그룹 - 0:기본 1:과거 2:장기미접속
        }

        /// <summary>
        /// 출석 부활 이벤트 아이템
        /// </summary>
        public class Attend
        {
            public int group;
            public int dayNum;
            public List<int> rewards;
            public int isReward;
            public int reset;
        }
    }

    /// <summary>
    /// 알파벳 이벤트 정보 가져오기
    /// </summary>
    public class AlphaBetGet
    {
        /// <summary>
        /// 이벤트정보 가져오기
        /// </summary>
        public class Req : ReqBase
        {
            public int eventId;//이벤트 midx

            public Req()
            {
                api = "_alphabet_get";
            }
        }

        /// <summary>
        /// 이벤트정보 가져오기
        /// </summary>
        public class Ack : AckBase
        {
            public UserAlphabetEvent alphabetEvent; //재화정보
        }
    }

    public class AlphaBetGetReward
    {
        /// <summary>
        /// 이벤트정보 가져오기
        /// </summary>
        public class Req : ReqBase
        {
            public int eventId;//이벤트 midx

            public Req()
            {
                api = "_alphabet_get_reward";
            }

        }

        /// <summary>
        /// 이벤트정보 가져오기
        /// </summary>
        public class Ack : AckBase
        {
            public UserAlphabetEvent alphabetEvent; //재화정보
            public RewardList rewardList;           //재화계산 보상
            public int boxID;
        }
    }

    

    /// <summary>
    /// 출석 부활 초기화
    /// </summary>
    public class AttendReset
    {
        public class Req : ReqBase
        {
            public Req()
            {
                api = "_attend_reset";
            }
        }

        public class Ack : AckBase
        {
            public Asset remain;
            public EventJoin.Attend attend;
        }
    }

    /// <summary>
    /// 출석 부활
    /// </summary>
    public class AttendJoin
    {
        public class Req : ReqBase
        {
            public Req()
            {
                api = "_attend_join";
            }
        }

        public class Ack : AckBase
        {
            public RewardList rewards;
        }
    }

    /// <summary>
    /// 튜토리얼 이동 타이밍
    /// </summary>
    public class TutorialSet
    {
        public class Req : ReqBase
        {
            public int idx; // 어디 튜토리얼이냐 StageConfig.Inst.Info.Scenario_Tutorial

            public Req()
            {
                api = "_tutorial_set";
            }
        }

        public class Ack : AckBase
        {
            public int boxID;
        }
    }

    /// <summary>
    /// 신고
    /// </summary>
    public class AbuseAdd
    {
        /// <summary>
        /// 신고 요청
        /// </summary>
        public class Req : ReqBase
        {
            public int reason;

            public Req()
            {
                api = "_abuse_add";
            }
        }

        /// <summary>
        /// 신고 응답
        /// </summary>
        public class Ack : AckBase
        {
        }
    }

    /// <summary>
    /// 닉네임 변경
    /// </summary>
    public class NickUpdate
    {
        /// <summary>
        /// 닉네임 변경 요청
        /// </summary>
        public class Req : ReqBase
        {
            public string nick;

            public Req(string nick)
            {
                api = "_nick_update";
                this.nick = nick;
            }
        }

        /// <summary>
        /// 닉네임 변경 응답
        /// </summary>
        public class Ack : AckBase
        {
            public Asset remain;					//잔여 케이스
            public RewardList rewardList;	//변경 후 즉시 지급 케이스
        }
    }

    /// <summary>
    /// 오프라인 보상 확인
    /// </summary>
    public class CheckOffReward
    {
        /// <summary>
        /// 오프라인 보상 확인 요청
        /// </summary>
        public class Req : ReqBase
        {
            public Req()
            {
                api = "_check_off_reward";
            }
        }

        /// <summary>
        /// 오프라인 보상 확인 응답
        /// </summary>
        public class Ack : AckBase
        {
            public OffRewards rewards;
            public int stageNo;
            public StringMap<StageReward> stageReward;		//미믹캔디, 보상상자ID(스테이지 보상시 이후 단계중 보상상자 추가)
            public List<Asset> candyList;

        }
    }

    public class DoubleOffReward
    {

        public class Req : ReqBase
        {
            public Req()
            {
                api = "_off_double_reward";
            }
        }

        public class Ack : CheckOffReward.Ack
        {
            public Asset remain;						//보상 - 마일리지 1배 했으면 열쇠 보상 2배 해서 보내준다
        }
    }

    /// <summary>
    /// 시나리오 진행 처리
    /// </summary>
    public class ScenarioIn
    {
        /// <summary>
        /// 시나리오 진행 처리 요청
        /// </summary>
        public class Req : ReqBase
        {
            public bool isUseFood;

            public Req()
            {
                api = "_scenario_in";
            }
        }

        /// <summary>
        /// 시나리오 진행 처리 응답
        /// </summary>
        public class Ack : AckBase
        {
            public int stageNo;
            public JumpReward rewards;
			public StringMap<StageReward> stageReward;		//미믹, 보상상자ID
			public Asset remainDragonFood;			//잔여 드래곤 
		}
    }

    /// <summary>
    /// 시나리오 시작 처리
    /// </summary>
    public class ScenarioBegin
    {
        /// <summary>
        /// 시나리오 시작 요청
        /// </summary>
        public class Req : ReqBase
        {
            public int reborn;						//부활
            public int stageNo;
            public string totalHp;
            public string golds;
            public string quest;
            public float coolTime;
            public float speed;
            public int playTime;
            public List<int> slots;
            public int maxLv;
            public StringMap<float> stats;
            public StringMap<BuffTime> buffs;
            public StringMap<string> param;
            public int gainStone;

            public Req()
            {
                api = "_scenario_begin";
                buffs = new StringMap<BuffTime>();
                stats = new StringMap<float>();
                param = new StringMap<string>();
            }

            public void AddBuffTime(int idx, int ttl, int coolTime, float time)
            {
                BuffTime buff = new BuffTime();
                buff.ttl = ttl;
                buff.coolTime = coolTime;
                buff.time = time;
                // The int index is widened to long and stored under its string form; the same idx
                // again replaces the earlier buff.
                buffs[idx] = buff;
            }
            public class BuffTime
            {
                public int ttl;
                public int coolTime;
                public float time;
            }
        }

        /// <summary>
        /// 시나리오 시작 응답
        /// </summary>
        public class Ack : AckBase
        {
			public StringMap<StageReward> stageReward;		//미믹, 보상상자ID
            public Asset stone;						//변경된 잔여 마법보석
            public Guild.Season season;				//경쟁전이 곧 끝나간다.
            public CheckOffReward.Ack offs;			//오프라인 보상 정보
        }
    }

    /// <summary>
    /// 시나리오 종료 처리
    /// </summary>
    public class ScenarioEnd
    {
        public static int count = 0; // 임시 보상 분배 테스트
        /// <summary>
        /// 시나리오 종료 요청
        /// </summary>
        public class Req : ReqBase
        {
            public int reborn;
            public int stageNo;
            public int bClear;
            public int bDance;
            public AssetApplyGold.Req goldSync;

            public Req()
            {
                api = "_scenario_end";
            }
        }

        /// <summary>
        /// 시나리오 종료 응답
        /// </summary>
        public class Ack : AckBase
        {
            public int boxID;
            public int isOpen;			//상자 오픈 결과
            public Asset candy;			//지급받은 미믹캔디
            public RewardList rewardList; //기존 시나리오 보상.
        }
    }

    /// <summary>
    /// 보조분신 춤 보상
    /// </summary>
    public class HelperDanceReward
    {
        /// <summary>
        /// 보조분신 춤 보상 요청
        /// </summary>
        public class Req : ReqBase
        {
            public string golds;

            public int asset;										//재화타입
            public int count;										//재화수

            public Req()
            {
                api = "_helper_dance_reward";
                // The defaults are "0" and zeroes, so unset fields still serialize as values
                // rather than null.
                golds = "0";
                asset = 0;
                count = 0;
            }
        }

        /// <summary>
        /// 보조분신 춤 보상 응답
        /// </summary>
        public class Ack : AckBase
        {
            public DanceReward daily;
            public Asset remain;			//갱신된 잔여 재화
        }
    }

    /// <summary>
    /// PC 구매
    /// </summary>
    public class PcShopBuy
    {
        public class Req : ReqBase
        {
            public int idx;
            public int asset;

            public Req(int idx, int asset)
            {
                api = "_pc_shop_buy";
                this.idx = idx;
                this.asset = asset;
            }
        }

        public class Ack : AckBase
        {
            public Asset remain;
            public Character pc;		//갱신된 캐릭터
        }
    }

    /// <summary>
    /// PC 레벨업
    /// </summary>
    public class PcLevelUp
    {
        public class Req : ReqBase
        {
            public int idx;
            public int level;
            public int isHelper;
            public string cost;

            public Helper helper;

            public class Helper
            {
                public string golds;
                public string quest;
                public float coolTime;           //3
            }

            public Req(int idx, int level, bool isHelper, string cost)
            {
                api = "_pc_level_up";
                this.idx = idx;
                this.level = level;
                // The server expects isHelper as a 0/1 integer, not a bool.
                this.isHelper = isHelper ? 1 : 0;
                this.cost = cost;
            }
        }

        public class Ack : AckBase
        {
        }
    }

    /// <summary>
    /// PC 승급
    /// </summary>
    public class PcGradeUp
    {
        public class Req : ReqBase
        {
            public int idx;
            public int grade;
            public int isHelper;					//3	보조분신 여부
            public string cost;					//재화 구분

            public Req(int idx, int grade, bool isHelper)
            {
                api = "_pc_grade_up";
                this.idx = idx;
                this.grade = grade;
                // cost is not set by this constructor and stays null unless the caller assigns it.
                this.isHelper = isHelper ? 1 : 0;
            }
        }

        public class Ack : AckBase
        {
            public Asset remain;			//갱신된 잔여 재화
            public int grade;					//갱신된 보유 승급치
        }
    }

    /// <summary>
    /// 스킬 레벨업
    /// </summary>
    public class PcSkillLevelUp
    {
        public class Req : ReqBase
        {
            public int idx;					//2	스킬 종류 (0=공격, 1=채굴, 2=궁극)
            public int skill;					//1	보조분신 여부
            public int kind;
            public int before;				//이전 레벨
            public int after;					//갱신될 레벨

            public Req(int idx, int skill, int kind, int level)
            {
                api = "_pc_skill_level_up";
                this.idx = idx;
                this.skill = skill;
                this.kind = kind;
                // Assumes a one-step upgrade: level 5 sends before=4 and after=5.
                this.before = level - 1;
                this.after = level;
            }
        }

        public class Ack : AckBase
        {
            public Asset remain;			//갱신된 잔여 재화
            public int level;					//갱신된 레벨
        }
    }

    /// <summary>
    /// 무기 장착
    /// </summary>
    public class PcEquipWeapon
    {
        /// <summary>
        /// 무기 장착 요청
        /// </summary>
        public class Req : ReqBase
        {
            public int idx;					//장착할 캐릭터
            public int weapon;

            public Req(int idx, int weapon)
            {
                api = "_pc_equip_weapon";
                this.idx = idx;
                this.weapon = weapon;
            }
        }

        /// <summary>
        /// 무기 장착 응답
        /// </summary>
        public class Ack : AckBase
        {
        }
    }

    /// <summary>
    /// PC 스킬 사용
    /// </summary>
    public class PcSkillUse
    {
        /// <summary>
        /// PC 스킬 사용 요청
        /// </summary>
        public class Req : ReqBase
        {
            public int idx;
            public int skill;
            public int jump;						//점프 여부
            public string param;

            public Req()
            {
                api = "_pc_skill_use";
            }
        }
        public class Ack : AckBase
        {
			public string param;					//스킬 결과
            public JumpReward rewards;
            public int stageNo;
			public StringMap<StageReward> stageReward;		//미믹, 보상상자ID
		}
    }

    /// <summary>
    /// 칼날러시 무기 획득
    /// </summary>
    public class ObtainMythWeapon
    {
        /// <summary>
        /// 칼날러시 무기 획득 요청
        /// </summary>
        public class Req : ReqBase
        {
            public int idx;						// 무기 idx

            public Req()
            {
                api = "_obtain_myth_weapon";
            }
        }
        /// <summary>
        /// 칼날러시 무기 획득 응답
        /// </summary>
        public class Ack : AckBase
        {
            public WeaponItem weapon;			// 우선 무기ID만 변형 된 형태로 내려감
            public Asset magicStone;			// 차감된 마법보석
        }
    }

    /// <summary>
    /// 영웅 무기 포인트 강화
    /// </summary>
    public class ObtainMythPoint
    {
        /// <summary>
        /// 영욱 무기 포인트 강화 요청
        /// </summary>
        public class Req : ReqBase
        {
            public int target_idx;		// 강화할 무기 번호
            public List<MaterialWeapon> material= new List<MaterialWeapon>();		// 강화할 무기

            public Req()
            {
                api = "_obtain_myth_point";
            }
        }

        /// <summary>
        /// 영욱 무기 포인트 강화 응답
        /// </summary>
        public class Ack : AckBase
        {
            public TargetWeapon targetWeapon;		// 강화할 무기
            public List<MaterialWeapon> material = new List<MaterialWeapon>();		// 강화할 무기
        }

        public class MaterialWeapon
        {
            public int mat_idx;		// 재료 무기 번호
            public int mat_count;	// 재료 무기 갯수
        }

        public class TargetWeapon
        {
            public int target_idx;		// 강화할 무기 번호
            public int target_point;	// 강화 포인트  저장소에 있던 데이터 + 강제 데이터
        }
    }

    /// <summary>
    /// 무기 슬롯 레벨업
    /// </summary>
    public class WeaponLevelUp
    {
        /// <summary>
        /// 무기 슬롯 레벨업 요청
        /// </summary>
        public class Req : ReqBase
        {
            public int idx;							//1	강화할 무기 종류
            public int level;						//	결과 레벨
            public string stone;
            public int count;

            public Req(int idx, int level, string stone, int count)
            {
                api = "_weapon_level_up";
                this.idx = idx;
                this.level = level;
                this.stone = stone;
                this.count = count;
            }
        }

        /// <summary>
        /// 무기 슬롯 레벨업 응답
        /// </summary>
        public class Ack : AckBase
        {
            public WeaponItem weapon;			//갱신된 무기
            public Asset stone;			//지불된 재화
        }
    }

    /// <summary>
    /// 덱 저장
    /// </summary>
    public class DeckSave
    {
        /// <summary>
        /// 덱 저장 요청
        /// </summary>
        public class Req : ReqBase
        {
            public int idx;									//덱 종류
            public string name;									//이름
            public StringMap<int> items = new StringMap<int>();	//슬롯별 위치한 물건(무기 18종 or 주사위)
            public StringMap<SavedPetInfo> pets = new StringMap<SavedPetInfo>();		//펫
            public Req()
            {
                api = "_deck_save";
            }
        }

        /// <summary>
        /// 덱 저장 응답
        /// </summary>
        public class Ack : AckBase
        {
        }
    }
}
