/*
 * Holds the player's game state in one instance reached through Inst, which builds the object and
 * runs InitData on first access, so any static member sets it up. Counters are wrapped in
 * IntEncrypt objects keyed by name strings, while continue, spawn, event and ranking data are
 * plain fields. InitData also starts network setup and the Tapjoy point check. When a user id is
 * stored, it also starts a ten-minute event poll whose remaining time Update counts down each
 * second. Friend scores arrive through one request per friend id and are sorted once every reply
 * or error has been counted.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using LitJson;

using System.Collections.Generic;

public class DataControl : MonoBehaviour {

	private IntEncrypt isRegistAdsId;//강제광고 id 보냈나?
	private IntEncrypt score=null;
	private IntEncrypt best_score=null;
	private IntEncrypt point=null;
	private IntEncrypt isOpenJalterenGameAds=null;
	private bool	   isInit = false;

	private IntEncrypt   selectchar;
	private IntEncrypt[] UsableChar;
	private string[]  NameChar;

	private IntEncrypt   uid_1;
	private IntEncrypt   uid_2;

	private IntEncrypt   play_count;
	private IntEncrypt   gacha_count;

	private JsonData     rank_data = null;

	private bool				m_bFacebook_Info_Check = false;
	private int 				m_iFacebook_Recv_Count = 0;
	private List<JsonData> 		friend_list 		   = new List<JsonData>();




  private string androidRecommend;
  private string iosRecommend;

  private Queue<int> spawnQueue;
  // Continue flow
  private bool isContinue = false;
  private int continueScore = 0;
  private int continueLevel = 0;
  private int spawnCount = 0;
  
  private JsonData 		eventData = null;//이벤트 데이터
  /// <summary>
  /// Six hours in seconds (6*3600 = 21600), used until an event reply supplies TIME_EVENT_SECOND.
  /// </summary>
  private int 			eventTime = 60 * 60* 6;//이벤트 시간
  private float 			playTime = 0.0f;

	public static int iCharCount = 16;


	public static int iContinueCost = 500;
	public static int iGetPointCost = 200;//포인트 얻기 최대 포인트
	public static int iBuyPoint = 1200;

	private static DataControl inst = null;
	private static System.Object lockObj = new System.Object();

	public static string OS
	{
		get	{ 
			return "0";
		}
	}
	
	private void InitData(){
		if(isInit == false) {
			isInit = true;
			
			isRegistAdsId = new IntEncrypt(0, "isRegistAdsId");
			score = new IntEncrypt(0, "score",false);
			best_score = new IntEncrypt(0, "best_score");
			// A new player starts with 200 points.
			point = new IntEncrypt(200, "point");
			isOpenJalterenGameAds = new IntEncrypt(0, "isOpenJalterenGameAds",false);
			
			selectchar = new IntEncrypt(0, "SelectChar");
			UsableChar = new IntEncrypt[iCharCount];
			// Only the first character starts unlocked, with value 1; the other 15 start at 0.
			UsableChar[0] = new IntEncrypt(1, "UsableChar" + 0);
			for(int i = 1; i < iCharCount; i++){
				UsableChar[i] = new IntEncrypt(0, "UsableChar" + i);
			}
			
			// Charecter Name List
			NameChar = new string[iCharCount];
			NameChar[0] = "Coni";
			NameChar[1] = "Wolly";
			NameChar[2] = "Bubba";
			NameChar[3] = "Coca";
			NameChar[4] = "Shiba";
			NameChar[5] = "JJiny";
			NameChar[6] = "Bull";
			NameChar[7] = "Hao";
			NameChar[8] = "PomPom";
			NameChar[9] = "Corgi";
			NameChar[10] = "Hiro";
			NameChar[11] = "Daisy";
			NameChar[12] = "Bella";
			NameChar[13] = "Max";
			NameChar[14] = "Chao";
			NameChar[15] = "Coon";


			uid_1 = new IntEncrypt(0, "uid_1");
			uid_2 = new IntEncrypt(0, "uid_2");

			play_count = new IntEncrypt(0, "playcount");
			gacha_count = new IntEncrypt(0, "gachacount");

			NetworkControl.Init( DataControl.OS );

			
			CheckTapjoy();
			
			// The event poll starts here only when a user id is already stored. Otherwise
			// CheckEvent has to be called later.
			if(GetUID() != 0) {
				CheckEvent();
			}
		}
	}

  #region Unity Events
  /// <summary>
  /// Saving on quit, pause and focus changes writes PlayerPrefs to disk whenever the app may be
  /// suspended or closed.
  /// </summary>
  void OnApplicationQuit()
	{
		PlayerPrefs.Save ();
	}
	
	void OnApplicationPause(bool pauseStatus)
	{
		PlayerPrefs.Save ();
	}
	
	void OnApplicationFocus(bool focusStatus)
	{
		PlayerPrefs.Save ();
	}
  #endregion

	public static void Init() {
		Inst.InitData ();
	}
	
	public static int Score {
		set {
			Inst.score.Set (value);
		}
		get {
			return Inst.score.Get ();
		}
	}

	public static int EventTime {
		set {
			Inst.eventTime = value;
		}
		get {
			return Inst.eventTime;
		}
	}

	public static JsonData EventData {
		set { 
			Inst.eventData = value;
		}
		get {
			return Inst.eventData;
		}
	}

	
	public static int Best_Score {
		set {
			Inst.best_score.Set (value);
		}
		get {
			return Inst.best_score.Get ();
		}
	}
	
	public static int Point {
		set {
			Inst.point.Set (value);
		}
		get {
			return Inst.point.Get();
		}
	}

	public static bool IsOpenJalterenGameAds {
		set {
			Inst.isOpenJalterenGameAds.Set_Bool (value);
		}
		get {
			return Inst.isOpenJalterenGameAds.Get_Bool();
		}
	}

	public static int SelectChar {
		set {
			Inst.selectchar.Set (value);
		}
		get {
			return Inst.selectchar.Get ();
		}
	}

	/// <summary>
	/// True only when every one of the iCharCount slots reports unlocked. The loop stops at the
	/// first locked slot.
	/// </summary>
	public static bool IsMaxUsableChar() {
		for(int i=0; i<iCharCount; i++) {
			if(GetUsableChar(i) == false) {
				return false;
			}
		}
		return true;
	}

	public static bool GetUsableChar (int iIndex)
	{
		return Inst.UsableChar [iIndex].Get_Bool();
	}
	public static void SetUsableChar (int iIndex, bool bFlag)
	{
		// Each change is followed by a character-count report to the server.
		Inst.UsableChar [iIndex].Set_Bool (bFlag);
		NetworkControl.Send_Set_Char_Count ();
	}

	public static string GetNameChar(int iIndex)
	{
		return Inst.NameChar[iIndex];
	}

	public static void SetUID(long UID){
		// The id is stored as two ints split at seven decimal digits: 123456789012 becomes 12345
		// and 6789012, and GetUID rebuilds it as 12345*10000000 + 6789012.
		Inst.uid_1.Set((int)(UID/10000000));
		Inst.uid_2.Set((int)(UID%10000000));
	}
	public static long GetUID(){
		long temp = 0;
		// The L suffix makes the multiplication happen in long before the low part is added.
		temp = Inst.uid_1.Get()*10000000L;
		temp += Inst.uid_2.Get();
		return temp;
	}

	public static int PlayCount{
		set{
			Inst.play_count.Set(value);
		}
		get{
			return Inst.play_count.Get();
		}
	}
	
	public static int GachaCount{
		set{
			Inst.gacha_count.Set(value);
			NetworkControl.Send_Set_Gacha_Count();
		}
		get {
			return Inst.gacha_count.Get ();
		}
	}

	
	public static JsonData RankData {
		set {
			Inst.rank_data = value;
			// Every ranking that is assigned is deduplicated at once, so the value must contain
			// MY_DATA, GLOBAL_RANK and COUNTRY_RANK.
			RankData_RemoveSamePic();
		}
		
		get {
			return Inst.rank_data;
		}
	}



  public static string AndroidRecommend
  {
    set
    {
      Inst.androidRecommend = value;
    }

    get
    {
      return Inst.androidRecommend;
    }
  }
  
  
  public static string IosRecommend
  {
    set
    {
      Inst.iosRecommend = value;
    }
    
    get
    {
      return Inst.iosRecommend;
    }
  }
  
  

  // Respawn Queue
  public static Queue<int> SpawnQueue {
    set {
			Inst.spawnQueue = value;
    }
    get {
      return Inst.spawnQueue;
    }
  }
  
  // Is Continue
  public static bool IsContinue {
    set {
      Inst.isContinue = value;
    }
    get {
      return Inst.isContinue;
    }
  }
  // ContinueScore
  public static int ContinueScore {
    set {
      Inst.continueScore = value;
    }
    get {
      return Inst.continueScore;
    }
  }
  // Continue Level
  public static int ContinueLevel {
    set {
			Inst.continueLevel = value;
    }
    get {
      return Inst.continueLevel;
    }
  }
  // ObstacleCount
  public static int SpawnCount {
    set {
      Inst.spawnCount = value;
    }
    get {
      return Inst.spawnCount;
    }
  }



  public static bool IsRegistAdsId
  {
    set {
      Inst.isRegistAdsId.Set_Bool (value);
    }
    get {
      return Inst.isRegistAdsId.Get_Bool();
    }
  }


	public static void RankData_RemoveSamePic()
	{
		string str_my_id = Inst.rank_data ["MY_DATA"] ["FB_ID"].ToString();
		
		
		JsonData 	obj_json;
		for(int k=0; k<2; k++)
		{
			if(k==0)			obj_json = Inst.rank_data ["GLOBAL_RANK"];
			else				obj_json = Inst.rank_data ["COUNTRY_RANK"];
			
			for(int i=0; i<obj_json.Count; i++)
			{
				string cur_id = obj_json [i] ["FB_ID"].ToString();
				// In both lists, an entry whose FB_ID is neither "0" nor the player's own and has
				// appeared earlier is set to "0". So ids A, B, A, me, me become A, B, 0, me, me,
				// and only the first occurrence keeps its id.
				if(cur_id != "0" && cur_id != str_my_id)
				{
					for(int j=0; j<i; j++)
					{
						string id2 = obj_json[j] ["FB_ID"].ToString();
						if(cur_id == id2)
						{
							obj_json[i] ["FB_ID"] = "0";
							break;
						}
					}
				}
			}
		}
	}

	
	public static void SetMyFacebookID(string FB_ID)
	{
		// Does nothing until ranking data has been received.
		if(Inst.rank_data == null) return;
		
		Inst.rank_data ["MY_DATA"] ["FB_ID"] = FB_ID;

		int		iItem;
		iItem = Convert.ToInt32 (RankData ["MY_GLOBAL_RANK"].ToString ());
		// Ranks are 1-based, so rank 3 writes index 2. A rank larger than the list length is left
		// alone.
		if(iItem <= Inst.rank_data ["GLOBAL_RANK"].Count)
		{
			Inst.rank_data ["GLOBAL_RANK"][iItem-1] ["FB_ID"] = FB_ID;
		}

		iItem = Convert.ToInt32 (RankData ["MY_COUNTRY_RANK"].ToString ());
		if(iItem <= Inst.rank_data ["COUNTRY_RANK"].Count)
		{
			Inst.rank_data ["COUNTRY_RANK"][iItem-1] ["FB_ID"] = FB_ID;
		}
	}





	public static List<JsonData> FriendList {
		set { 
			Inst.friend_list = value;
		}
		get {
			return Inst.friend_list;
		}
	}

	public static void CheckFriendData()
	{
		if(FacebookControl.IsLoggedIn())
		{
			// Requests are sent only once per login. The flag is cleared only by a call made while
			// logged out.
			if(Inst.m_bFacebook_Info_Check) return;
			Inst.m_bFacebook_Info_Check = true;

			Inst.friend_list.Clear();
			List<string> friend_ids = FacebookControl.GetFriendIds ();

			// The pending count equals the number of requests. Each reply or error lowers it, and
			// the list is sorted when it reaches zero. With no friends, no request is sent and the
			// count is already zero.
			Inst.m_iFacebook_Recv_Count = friend_ids.Count;

			for(int i=0; i<friend_ids.Count; i++)
			{
				NetworkControl.Send_Facebook_Info(friend_ids [i],Recv_Facebook_Info, Recv_Facebook_Info_Error);
			}
		}
		else
		{
			Inst.friend_list.Clear();
			Inst.m_bFacebook_Info_Check = false;
			Inst.m_iFacebook_Recv_Count = 0;
		}
	}

	private static void Recv_Facebook_Info(JsonData item)
	{
		// A reply without DATA still counts as answered.
		Inst.m_iFacebook_Recv_Count --;
		
		if(item ["DATA"] != null)
		{
			Inst.friend_list.Add(item["DATA"]);
		}
		
		if(IsFacebookLoadDone())
		{
			FriendData_Sort();
			NetworkControl.Send_Set_Friend_Count();
		}
	}

	private static void Recv_Facebook_Info_Error()
	{
		Inst.m_iFacebook_Recv_Count --;


		if(IsFacebookLoadDone())
		{
			FriendData_Sort();
			NetworkControl.Send_Set_Friend_Count();
		}
	}


	public static bool IsFacebookLoadDone()
	{
		// Also true before any request, since the count starts at 0.
		if(Inst.m_iFacebook_Recv_Count <= 0) return true;
		return false;
	}

	private static void FriendData_Sort()
	{
		Inst.friend_list.Sort((a,b) =>
		                      {
			// Sorts in descending order of SCORE: for a=10 and b=30 the result is 20, so 30 sorts
			// first. SCORE is stored as text and parsed on each comparison.
			return Convert.ToInt32(b["SCORE"].ToString()) - Convert.ToInt32(a["SCORE"].ToString());
		});

	}


	public static void FriendData_MyData_Update()
	{

		for(int i=0; i<Inst.friend_list.Count; i++)
		{
			// Only the first entry matching the logged-in user's id gets the current best score,
			// and then the list is sorted again.
			if( Inst.friend_list[i]["FB_ID"].ToString() == FacebookControl.GetUserId() )
			{
				Inst.friend_list[i]["SCORE"] = Best_Score.ToString();
				break;
			}		
					
		}
		FriendData_Sort();
	}

	public static int FriendData_GetCount(int iScore)
	{
		int iCount = 0;
		for(int i=0; i<Inst.friend_list.Count; i++)
		{
			// Counts the friends whose score equals iScore exactly.
			int cur = Convert.ToInt32 ( Inst.friend_list[i]["SCORE"].ToString() );
			if(cur == iScore)
			{
				iCount ++;
			}
		}
		return iCount;
	}

	public static int GetCharacterIndex(string productId)
	{
		// What remains of the product id after the productDogPrefix length must equal a lowercased
		// name, so the prefix followed by shiba gives 4. No match returns -1.
		string productName = productId.Substring(IapControl.productDogPrefix.Length);

		for(int i=0; i<Inst.NameChar.Length; i++)
		{
			if(Inst.NameChar[i].ToLower().Equals(productName))
			{
				return i;
			}
		}
		return -1;
	}

	

	public static void CheckAdsId()
	{
		Inst.RegistAdsID();
	}

	void Update()
	{
		playTime += Time.deltaTime;
		if (playTime > 1f)
		{
			// Subtracting 1 instead of resetting keeps the leftover fraction. eventTime drops by
			// one each second and stays at 0 once it gets there, for example 2, 1, 0, 0.
			playTime -= 1;
			if (EventTime - 1 < 0)
			{
				EventTime = 0;
			}
			else
			{
				EventTime -= 1;
			}

          
		}
	}
	
	private void CheckTapjoy()
	{
		TapjoyControl.Init (CallbackTapjoyInit);
	}

	private void CallbackTapjoyInit(bool result)
	{
		if (result) {		
			// Points are requested only after a successful init.
			TapjoyControl.GetPoint(CallbackTapjoyGetPoint);
		}
	}
	
	private void CallbackTapjoyGetPoint(int _point)
	{
		// Only a positive amount is added to Point and reported with the user id.
		if (_point > 0) {
			Point+=_point;
			NetworkControl.Send_Set_Tapjoy(GetUID().ToString(), _point);
		}
	}



	private void RegistAdsID()
	{
		// Registration needs a user id, is skipped once the flag is set, and sends nothing for an
		// empty ad id.
		if(GetUID()==0){
			return;
		}

		if(IsRegistAdsId){
			return;
		}

		string adsId = PluginsControl.GetAdId();
		if(adsId.Length > 0){
			NetworkControl.Send_Set_AdsId(GetUID().ToString(), adsId, CallbackSetAdsId);
		}
	}

	private void CallbackSetAdsId(JsonData item)
	{
		// The flag is set only in this success callback, so a send that does not succeed leaves
		// CheckAdsId free to try again.
		IsRegistAdsId = true;
	}
	

	
	
	public static void CheckEvent()
	{	
		Inst.StartCoroutineEvent ();
	}

	private void StartCoroutineEvent()
	{
		StartCoroutine(CoroutineCheckEvent());
	}
	
	private IEnumerator CoroutineCheckEvent()
	{
		while(true)
		{
			if(GetUID() != 0)
			{
                NetworkControl.Send_Get_Event(GetUID().ToString(), CallbackGetEvent, CallbackGetEventError);
			}
			// Each pass polls and then waits ten minutes. The loop never ends, and a zero id skips
			// only that pass.
			yield return new WaitForSeconds(10 * 60f);//10분에 한번씩 갱신
		}
	}
	
	private void CallbackGetEvent(JsonData item)
	{
		DataControl.EventData = item;
		
		// The whole reply is kept as EventData. The countdown is replaced only when the reply has
		// TIME_EVENT_SECOND.
		if(item["TIME_EVENT_SECOND"] != null) 
		{
			DataControl.EventTime = Convert.ToInt32( item["TIME_EVENT_SECOND"].ToString() );
		}
	}

	private void CallbackGetEventError()
	{
		// A failed poll clears the event data but leaves the countdown running.
		DataControl.EventData = null;
	}


	private static DataControl Inst {
		get{
			if (inst == null) {
				lock(lockObj) {
					if (inst == null) {
						// The getter runs InitData itself, so the first access through any static
						// member performs the full setup.
						inst = Factory.MakeDataControlDontDestroy ();
            inst.InitData();
					}
				}
			}
			return inst;
		}
	}
}
