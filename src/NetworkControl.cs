/*
 * Sends JSON requests to a ranking server from one lazily created, persistent instance and reports
 * each reply to a result or error callback. Static Send_ methods build a payload and pass it
 * either to send, which refuses to post until a user id exists, or to sendNoChecking, used by
 * registration and the ad-type query, which must work without one. Init starts a check that
 * registers when no id is stored, and registration retries after an error. Every request goes
 * through SendData, which encodes the body, polls with a timeout and succeeds only when RESULT is
 * SUCCESS.
 */
using System.Collections;
using System.Text;
using LitJson;
using UnityEngine;

public class NetworkControl : MonoBehaviour
{
	public delegate void ResultDelegate(JsonData item);

	public delegate void ErrorDelegate();

	private bool isInit;

	private string mainPath = "http://ranking.example/001_runningdog/";

	private Encoding encoding = Encoding.UTF8;

	private byte[] contTag = new byte[5] { 99, 111, 110, 116, 61 };

	/// <summary>
	/// Sent as OS in registration and ad-type requests. It is set by the first Init call.
	/// </summary>
	private string osType = "0";

	private static NetworkControl inst = null;

	private static UnityEngine.Object lockObj = new UnityEngine.Object();

	internal static NetworkControl Inst
	{
		get
		{
			if (inst == null)
			{
				lock (lockObj)
				{
					if (inst == null)
					{
						inst = Factory.MakeNetworkControlDontDestroy();
					}
				}
			}
			return inst;
		}
	}

	public static void Init(string _osType)
	{
		Inst.InitData(_osType);
	}

	private void InitData(string _osType)
	{
		// Later Init calls are ignored, so the first os type stays in use.
		if (!isInit)
		{
			isInit = true;
			osType = _osType;
			StartCoroutine(CheckUID());
		}
	}

	private IEnumerator CheckUID()
	{
		// A stored UID of 0 is treated as not registered.
		if (DataControl.GetUID() == 0L)
		{
			Send_Regist();
		}
		yield return null;
	}

	public void Send_Regist()
	{
		JsonData jsonData = new JsonData();
		jsonData["OS"] = osType;
		Inst.sendNoChecking("regist.php", jsonData, Recv_Regist, Recv_Regist_Error);
	}

	private void Recv_Regist(JsonData item)
	{
		// Saves the server-issued UID and passes it to Tapjoy as the user id before calling
		// DataControl.CheckEvent.
		long uid = (long)item["UID"];
		DataControl.SetUID(uid);
		TapjoyUnity.Tapjoy.SetUserID(uid.ToString());
		DataControl.CheckEvent();
	}

	/// <summary>
	/// Runs CheckUID again, which re-sends registration while the UID is still 0, so registration
	/// keeps retrying after each failure.
	/// </summary>
	private void Recv_Regist_Error()
	{
		StartCoroutine(CheckUID());
	}

	public static void Send_Score(bool bBestScore, ResultDelegate resultDelegate)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = DataControl.GetUID();
		jsonData["SCORE"] = DataControl.Score;
		jsonData["DOG_INDEX"] = DataControl.SelectChar;
		jsonData["COUNT"] = DataControl.PlayCount;
		jsonData["BEST"] = bBestScore;
		jsonData["POINT"] = DataControl.Point;
		jsonData["CONTINUE"] = DataControl.IsContinue;
		Inst.send("score.php", jsonData, resultDelegate);
	}

	public static void Send_HighScore(int score, ResultDelegate resultDelegate = null, ErrorDelegate errorDelegate = null)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = DataControl.GetUID();
		jsonData["SCORE"] = score;
		Inst.send("highscore_fix.php", jsonData, resultDelegate, errorDelegate);
	}

	public static void Send_Get_Ranking(ResultDelegate resultDelegate, ErrorDelegate errorDelegate)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = DataControl.GetUID();
		Inst.send("get_ranking.php", jsonData, resultDelegate, errorDelegate);
	}

	public static void Send_Facebook(ResultDelegate resultDelegate)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = DataControl.GetUID();
		jsonData["FB_ID"] = FacebookControl.GetUserId();
		jsonData["FB_NAME"] = FacebookControl.GetName(FacebookControl.GetUserId());
		Inst.send("facebook_set.php", jsonData, resultDelegate);
	}

	public static void Send_Facebook_Delete(ResultDelegate resultDelegate)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = DataControl.GetUID();
		Inst.send("facebook_delete.php", jsonData, resultDelegate);
	}

	public static void Send_Facebook_Info(string FB_ID, ResultDelegate resultDelegate, ErrorDelegate errorDelegate)
	{
		JsonData jsonData = new JsonData();
		jsonData["FB_ID"] = FB_ID;
		jsonData["MY_FB_ID"] = FacebookControl.GetUserId();
		Inst.send("facebook_info.php", jsonData, resultDelegate, errorDelegate);
	}

	public static void Send_Restore_Dog_Ios(string store, string payload, ResultDelegate resultDelegate = null, ErrorDelegate errorDelegate = null)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = DataControl.GetUID();
		jsonData["STORE"] = store;
		jsonData["PAYLOAD"] = payload;
		Inst.send("restoredogios.php", jsonData, resultDelegate, errorDelegate);
	}

	public static void Send_Buy_Dog(string store, string productId, string orderId, string signedData, string signature, ResultDelegate resultDelegate, ErrorDelegate errorDelegate)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = DataControl.GetUID();
		jsonData["STORE"] = store;
		jsonData["PRODUCTID"] = productId;
		jsonData["ORDERID"] = orderId;
		jsonData["SIGNEDDATA"] = signedData;
		jsonData["SIGNATURE"] = signature;
		Inst.send("buydog.php", jsonData, resultDelegate, errorDelegate);
	}

	public static void Send_Buy_Dog_Ios(string store, string payload, ResultDelegate resultDelegate, ErrorDelegate errorDelegate)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = DataControl.GetUID();
		jsonData["STORE"] = store;
		jsonData["PAYLOAD"] = payload;
		Inst.send("buydogios.php", jsonData, resultDelegate, errorDelegate);
	}

	/// <summary>
	/// Counts how many of the first iCharCount characters DataControl reports as usable, and sends
	/// that count.
	/// </summary>
	public static void Send_Set_Char_Count()
	{
		int charCount = 0;
		for (int i = 0; i < DataControl.iCharCount; i++)
		{
			if (DataControl.GetUsableChar(i))
			{
				charCount++;
			}
		}
		JsonData jsonData = new JsonData();
		jsonData["UID"] = DataControl.GetUID();
		jsonData["DATA"] = charCount;
		Inst.send("set_char_count.php", jsonData);
	}

	public static void Send_Set_Friend_Count()
	{
		// Sent only while logged in to Facebook. Otherwise nothing is sent and no callback runs.
		if (FacebookControl.IsLoggedIn())
		{
			JsonData jsonData = new JsonData();
			jsonData["UID"] = DataControl.GetUID();
			jsonData["DATA"] = DataControl.FriendList.Count;
			Inst.send("set_friend_count.php", jsonData);
		}
	}

	public static void Send_Set_Gacha_Count()
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = DataControl.GetUID();
		jsonData["DATA"] = DataControl.GachaCount;
		Inst.send("set_gacha_count.php", jsonData);
	}

	public static void Send_Set_Tapjoy(string uid, int chargePoint, ResultDelegate resultDelegate = null, ErrorDelegate errorDelegate = null)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = uid;
		jsonData["POINT"] = chargePoint;
		Inst.send("set_tapjoy.php", jsonData, resultDelegate, errorDelegate);
	}

	public static void Send_Get_Event(string uid, ResultDelegate resultDelegate = null, ErrorDelegate errorDelegate = null)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = uid;
		Inst.send("get_event.php", jsonData, resultDelegate, errorDelegate);
	}

	public static void Send_Set_GiftEvent(string uid, ResultDelegate resultDelegate = null, ErrorDelegate errorDelegate = null)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = uid;
		Inst.send("set_gift_event.php", jsonData, resultDelegate, errorDelegate);
	}

	public static void Send_Set_SpecialEvent(string uid, ResultDelegate resultDelegate = null, ErrorDelegate errorDelegate = null)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = uid;
		Inst.send("set_special_event.php", jsonData, resultDelegate, errorDelegate);
	}

	public static void Send_Set_TimeEvent(string uid, ResultDelegate resultDelegate = null, ErrorDelegate errorDelegate = null)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = uid;
		Inst.send("set_time_event.php", jsonData, resultDelegate, errorDelegate);
	}

	public static void Send_Get_Ad_Type(ResultDelegate resultDelegate = null, ErrorDelegate errorDelegate = null)
	{
		JsonData jsonData = new JsonData();
		jsonData["OS"] = Inst.osType;
		// Uses sendNoChecking, so it can be sent before registration has produced a UID.
		Inst.sendNoChecking("get_ad_type.php", jsonData, resultDelegate, errorDelegate);
	}

	public static void Send_Set_AdsId(string uid, string adsId, ResultDelegate resultDelegate = null, ErrorDelegate errorDelegate = null)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = uid;
		jsonData["ADID"] = adsId;
		Inst.send("set_adid.php", jsonData, resultDelegate, errorDelegate);
	}

	private void sendNoChecking(string path, JsonData data, ResultDelegate resultDelegate = null, ErrorDelegate errorDelegate = null)
	{
		StartCoroutine(SendData(path, data.ToJson(), resultDelegate, errorDelegate));
	}

	internal void send(string path, JsonData data, ResultDelegate resultDelegate = null, ErrorDelegate errorDelegate = null)
	{
		// Without a UID no request is made, and the error callback, if given, runs at once.
		if (DataControl.GetUID() == 0L)
		{
			if (errorDelegate != null)
			{
				errorDelegate();
			}
		}
		else
		{
			StartCoroutine(SendData(path, data.ToJson(), resultDelegate, errorDelegate));
		}
	}

	/// <summary>
	/// The default data applies only when a caller omits it. The timer adds 0.1 per poll, so with
	/// the default timeOut of 5 it gives up after roughly fifty polls.
	/// </summary>
	private IEnumerator SendData(string path, string data = "{\"data\":0}", ResultDelegate resultDelegate = null, ErrorDelegate errorDelegate = null, float timeOut = 5f)
	{
		byte[] postData = Encode(data.ToCharArray());
		using WWW rqst = new WWW(mainPath + path, postData);
		float timer = 0f;
		bool isTimeOut = false;
		while (!rqst.isDone)
		{
			if (timer > timeOut)
			{
				isTimeOut = true;
				Debug.Log("Time Out");
				break;
			}
			timer += 0.1f;
			yield return new WaitForSeconds(0.1f);
		}
		// Success needs no timeout, no transport error, parseable JSON and RESULT equal to
		// SUCCESS. A parse failure leaves result null and falls through to the error callback.
		if (!isTimeOut && rqst.error == null)
		{
			JsonData item = null;
			string result = null;
			try
			{
				item = JsonMapper.ToObject(rqst.text);
				result = item["RESULT"].ToString();
			}
			catch (System.Exception)
			{
			}
			if (result == "SUCCESS")
			{
				if (resultDelegate != null)
				{
					resultDelegate(item);
				}
				// Ends here so the error callback below runs only on failure.
				yield break;
			}
		}
		if (errorDelegate != null)
		{
			errorDelegate();
		}
	}

	/// <summary>
	/// Appends a checksum field to the UTF-8 JSON, XORs every byte with a fixed key and
	/// Base64-encodes the result. It then writes contTag followed by the Base64 bytes, expanding
	/// each byte equal to 43 into three bytes.
	/// </summary>
	public byte[] Encode(char[] text)
	{
		byte[] textBytes = encoding.GetBytes(text);
		// The checksum is the byte sum modulo 1000. For example, bytes summing to 2345 give 345,
		// so the text ends with &sum=345 before encoding.
		byte[] sumBytes = encoding.GetBytes($"&sum={GetCheckSum(textBytes)}");
		byte[] message = new byte[textBytes.Length + sumBytes.Length];
		System.Buffer.BlockCopy(textBytes, 0, message, 0, textBytes.Length);
		System.Buffer.BlockCopy(sumBytes, 0, message, textBytes.Length, sumBytes.Length);
		byte key = 21;
		for (int i = 0; i < message.Length; i++)
		{
			message[i] = (byte)(message[i] ^ key);
		}
		byte[] base64Bytes = encoding.GetBytes(System.Convert.ToBase64String(message));
		byte[] escaped = new byte[base64Bytes.Length * 3];
		System.Buffer.BlockCopy(contTag, 0, escaped, 0, contTag.Length);
		int length = contTag.Length;
		for (int j = 0; j < base64Bytes.Length; j++)
		{
			if (base64Bytes[j].Equals(43))
			{
				escaped[length++] = 37;
				escaped[length++] = 50;
				escaped[length++] = 66;
			}
			else
			{
				escaped[length++] = base64Bytes[j];
			}
		}
		// Copies only the bytes actually written, since expansion changes the final length.
		byte[] result = new byte[length];
		System.Buffer.BlockCopy(escaped, 0, result, 0, length);
		return result;
	}

	private int GetCheckSum(byte[] data)
	{
		int sum = 0;
		for (int i = 0; i < data.Length; i++)
		{
			sum += data[i];
		}
		return sum % 1000;
	}
}
