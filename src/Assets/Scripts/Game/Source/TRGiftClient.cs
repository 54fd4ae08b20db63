/*
 * Polls a gift server for gifts to this player, checks each gift against an MD5 hash, credits its
 * reward, and can also send an engine part to another player. checkForGiftIfNeeded limits how
 * often it polls by using the "TDLastGiftCheck" PlayerPrefs value, which checkForGift and
 * getGiftID both reset to the current Unix time. A gift request needs TRPlayer.giftID, so when
 * that is null checkForGift asks for an ID instead, and WaitForGiftID stores it, which leaves the
 * gift request for the next check. Each request is a WWW whose reply is read by a coroutine
 * started on this component, and every hash here is taken over the fields with _ss appended.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class TRGiftClient : MonoBehaviour
{
	public event Action<bool> SignalGiftSent;			// success / fail
	
	/// <summary>
	/// Appended to every string hashed here, both in outgoing request paths and when received gifts
	/// are verified, so a gift passes only when its hash was made with this same value.
	/// </summary>
	private string _ss = "YOUR_GIFT_SECRET";
	
	/// <summary>
	/// Base of every request URL; paths such as gift/get_gifts/ are appended directly, so it must
	/// end with a slash.
	/// </summary>
	private string _giftHost = "http://trupdate.example/";
	
	// Wait for 10 minutes before checking again
	private float _checkFreq = 600;
	
	public TRGiftClient()
	{
	}
	
	/// <summary>
	/// Requests gifts when no check time is stored yet or when at least _checkFreq seconds have
	/// passed since the last one; e.g. with a stored 1000 and a current 1500 the gap of 500 is too
	/// short, while at 1600 the gap of 600 triggers checkForGift.
	/// </summary>
	public void checkForGiftIfNeeded()
	{
		TRGame.Log("Check for gift?");

		// PlayerPrefs.GetFloat returns 0 for a missing key, and the branch below treats 0 as never
		// checked.
		float lastCheck = PlayerPrefs.GetFloat("TDLastGiftCheck");
		// The epoch is converted to local time so that subtracting it from the local DateTime.Now
		// gives seconds since the epoch with no time-zone offset.
		DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).ToLocalTime();                 
		TimeSpan timeSinceStart = System.DateTime.Now - epochStart;
		float unixTimestamp = (float)timeSinceStart.TotalSeconds;
		
		if(lastCheck == 0)
		{
			checkForGift();
		}
		else
		{
			float time = unixTimestamp - lastCheck;
			if(time >= _checkFreq)
				checkForGift();
		}
	}
	
	/// <summary>
	/// Coroutine started by checkForGift; it waits for the download, applies each gift in the
	/// "gifts" list whose hash matches, and starts another check whenever the list held at least
	/// one entry, so gifts keep being fetched until the server returns an empty list.
	/// </summary>
	public System.Collections.IEnumerator WaitForGiftRequest(WWW www)
	{
		yield return www;
		 
		if(www.error == null) 
		{
			if(www.text != string.Empty)
			{
				Dictionary<string, object> dict = Json.Deserialize(www.text) as Dictionary<string, object>;
				
				if(dict != null && dict.ContainsKey("gifts"))
				{
					bool gift = false;
					// Each entry must be an object with string values for from_id, from, type,
					// gift_string, hash and quantity; quantity arrives as a numeric string.
					foreach(Dictionary<string, object> giftDict in (List<object>)dict["gifts"])
					{
						gift = true;
						
						string fromID = (string)giftDict["from_id"];
						string fromName = (string)giftDict["from"];
						string type = (string)giftDict["type"];
						string giftString = (string)giftDict["gift_string"];
						string hash = (string)giftDict["hash"];
						int quantity = int.Parse((string)giftDict["quantity"]);
						
						string rewardStr = string.Empty;

						// get the string since doubles don't output as ints
						string md5hash = fromID+fromName+type+giftString+quantity.ToString()+_ss;
						
						// then hash
						md5hash = NBUtils.CalculateMD5Hash(md5hash);
						
						// A gift whose hash does not match is skipped with no message, but it
						// still counts toward the follow-up check below because gift was already
						// set.
						if(md5hash == hash)
						{
							// For coins, bux and both crate types gift_string is the amount; for
							// part, engine and fuel it is the engine ID and quantity is the count.
							// An unmatched type leaves rewardStr empty, but the dialog, XP and
							// save below still happen.
							if(type == "coins"){
								TRPlayer.coins += int.Parse(giftString);
								rewardStr = giftString+" Coins";
							}
							else if(type == "bux"){
								TRPlayer.bux += int.Parse(giftString);
								rewardStr = giftString+" bux";
							}
							else if(type == "crate"){
								TRCrates.addCrate(1,int.Parse(giftString));
								// Plural only when the string is not exactly "1": "1 crate", but
								// "3 crates".
								rewardStr = giftString+" crate"+(giftString == "1"?string.Empty:"s");
							}
							else if(type == "scrate"){
								TRCrates.addCrate(-1,int.Parse(giftString));
								rewardStr = giftString+" special crate"+(giftString == "1"?string.Empty:"s");
							}
							else if(type == "part"){
								// Used only for its name in the message; a missing name is shown
								// as Unknown.
								TREngineInfo eInfo = new TREngineInfo(int.Parse(giftString), "E");
								if(eInfo.name == null)
								{
									eInfo.name = "Unknown";
								}
								TRParts.addParts(int.Parse(giftString), quantity);
								// e.g. quantity 2 gives "2 <engine name> parts"; quantity 1 drops
								// the s.
								rewardStr = quantity+" "+eInfo.name+" part"+(quantity>1?"s":string.Empty);
							}
							else if(type == "engine"){
								TREngineInfo eInfo = new TREngineInfo(int.Parse(giftString), "E");
								if(eInfo.name == null)
								{
									eInfo.name = "Unknown";
								}
								TRYard.addItem(int.Parse(giftString), TRYardType.engine, quantity);
								rewardStr = quantity+" "+eInfo.name+" Engine"+(quantity>1?"s":string.Empty);
							}
							else if(type == "fuel"){
								TREngineInfo eInfo = new TREngineInfo(int.Parse(giftString), "E");
								if(eInfo.name == null)
								{
									eInfo.name = "Unknown";
								}
								TRYard.addItem(int.Parse(giftString), TRYardType.fuel, quantity);
								rewardStr = quantity+" "+eInfo.name+" Fuel Car"+(quantity>1?"s":string.Empty);
							}
														
							// Every sender except one fixed name is shown by its ID instead of its
							// name.
							if(fromName != "Velrebex")
							{
								fromName = fromID;
							}
							
							// Success in receiving the gift
							TRDialog dlg = new TRDialog(fromName+" has sent you "+rewardStr+".", "OK");
							TRDialogQueue.addDialog(dlg);
							// Each accepted gift also adds one XP and calls saveGame before the
							// next entry is read.
							TRPlayer.xp++;
							TRPlayer.saveGame();
						}
					}
					
					// Continue checking for gifts, a bit behind the scenes
					if(gift)
						checkForGift();
				}
			}
		}
		else 
		{
			TRGame.Log("WWW Error: "+ www.error);
		}   
	}
	
	/// <summary>
	/// Coroutine started by getGiftID; it stores the server's player_id as TRPlayer.giftID and does
	/// not request gifts itself, so the first gift request waits for the next due check.
	/// </summary>
	public System.Collections.IEnumerator WaitForGiftID(WWW www)
	{
		yield return www;

		if(www.error == null) 
		{
			if(www.text != string.Empty)
			{
				Dictionary<string, object> dict = Json.Deserialize(www.text) as Dictionary<string, object>;
				
				if(dict != null && dict.ContainsKey("player_id"))
				{
					TRPlayer.giftID = (string)dict["player_id"];
				}
			}
		}
		else 
		{
			TRGame.Log("WWW Error: "+ www.error);
		}
	}
	
	/// <summary>
	/// Coroutine started by sendPart; it reports success when the reply parses as an object with a
	/// "response" key, whatever that key's value, and raises SignalGiftSent on every outcome,
	/// network errors included.
	/// </summary>
	public System.Collections.IEnumerator WaitForSendGift(WWW www)
	{
		yield return www;
		
		bool ret = false;
		
		if(www.error == null) 
		{
			if(www.text != string.Empty)
			{
				TRGame.Log(www.text);
				
				Dictionary<string, object> dict = Json.Deserialize(www.text) as Dictionary<string, object>;
				
				if(dict != null && dict.ContainsKey("response"))
				{
					ret = true;
				}
			}
		}
		else 
		{
			TRGame.Log("WWW Error: "+ www.error);
		}
		
		if(SignalGiftSent != null) { 
			SignalGiftSent(ret);
		}
	}
	
	/// <summary>
	/// Stamps the check time first, so a failed or pending request still delays the next automatic
	/// check by _checkFreq.
	/// </summary>
	public void checkForGift()
	{
		DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).ToLocalTime();                 
		TimeSpan timeSinceStart = System.DateTime.Now - epochStart;
		float unixTimestamp = (float)timeSinceStart.TotalSeconds;
		
		PlayerPrefs.SetFloat("TDLastGiftCheck", unixTimestamp);
		
		if(TRPlayer.giftID == null)
		{
			getGiftID();
			return;
		}
		
		// A random number t makes each request path differ; the hash covers giftID/t plus _ss and
		// is sent as the last path segment.
		System.Random rand = new System.Random();
		int t = rand.Next();
		
		TRGame.Log(NBUtils.playerID()+"/"+t.ToString());
		string hashStr = NBUtils.CalculateMD5Hash(TRPlayer.giftID+"/"+t.ToString()+_ss);
		
		TRGame.Log(Uri.EscapeUriString(_giftHost+"gift/get_gifts/"+TRPlayer.giftID+"/"+t.ToString()+"/"+hashStr));
		WWW www = new WWW(Uri.EscapeUriString(_giftHost+"gift/get_gifts/"+TRPlayer.giftID+"/"+t.ToString()+"/"+hashStr));   
		StartCoroutine(WaitForGiftRequest(www));
	}
	
	/// <summary>
	/// Requests a new player ID with three random numbers and their hash, e.g. the path
	/// player/id/a/b/c/&lt;md5 of "a/b/c" plus _ss&gt;.
	/// </summary>
	public void getGiftID()
	{
		DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).ToLocalTime();                 
		TimeSpan timeSinceStart = System.DateTime.Now - epochStart;
		float unixTimestamp = (float)timeSinceStart.TotalSeconds;
		
		PlayerPrefs.SetFloat("TDLastGiftCheck", unixTimestamp);
		
		int ts1 = RXRandom.Int();
		int ts2 = RXRandom.Int();
		int ts3 = RXRandom.Int();
		
		TRGame.Log(ts1.ToString()+"/"+ts2.ToString()+"/"+ts3.ToString());
		string hashStr = NBUtils.CalculateMD5Hash(ts1.ToString()+"/"+ts2.ToString()+"/"+ts3.ToString()+_ss);
		
		TRGame.Log(Uri.EscapeUriString(_giftHost+"player/id/"+ts1.ToString()+"/"+ts2.ToString()+"/"+ts3.ToString()+"/"+hashStr));
		WWW www = new WWW(Uri.EscapeUriString(_giftHost+"player/id/"+ts1.ToString()+"/"+ts2.ToString()+"/"+ts3.ToString()+"/"+hashStr));
		StartCoroutine(WaitForGiftID(www));
	}
	
	/// <summary>
	/// Sends one part of engine engineID to the player whose ID is to; the hash covers sender,
	/// recipient, the word part, the engine ID and a random number, in path order, and the result
	/// arrives through SignalGiftSent.
	/// </summary>
	public void sendPart(string to, int engineID)
	{
		int t1 = RXRandom.Int();
		
		string hashStr = NBUtils.CalculateMD5Hash(TRPlayer.giftID+"/"+to+"/part/"+engineID.ToString()+"/"+t1.ToString()+_ss);
		TRGame.Log(Uri.EscapeUriString(_giftHost+"gift/send_gift/"+TRPlayer.giftID+"/"+to+"/part/"+engineID.ToString()+"/"+t1.ToString()+"/"+hashStr));
		WWW www = new WWW(Uri.EscapeUriString(_giftHost+"gift/send_gift/"+TRPlayer.giftID+"/"+to+"/part/"+engineID.ToString()+"/"+t1.ToString()+"/"+hashStr));
		StartCoroutine(WaitForSendGift(www));
	}
}
