using LitJson;

/// <summary>
/// Reports the promotion popup's clicks to the game server through NetworkControl's send path.
/// </summary>
public class ServiceControl
{
	public static void Send_ClickPromotion(string clickGameId, NetworkControl.ResultDelegate resultDelegate = null, NetworkControl.ErrorDelegate errorDelegate = null)
	{
		JsonData jsonData = new JsonData();
		jsonData["UID"] = DataControl.GetUID();
		jsonData["GAME_ID"] = clickGameId;
		NetworkControl.Inst.send("click_promotion.php", jsonData, resultDelegate, errorDelegate);
	}
}
