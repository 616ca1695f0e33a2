using System;
using UnityEngine;

/// <summary>
/// The purchase details inside a Google Play receipt of the store. The receipt is JSON whose Payload
/// is JSON again, and the payload's "json" field is the purchase itself as a JSON string. A receipt
/// that cannot be read leaves json empty (no order, not auto-renewing). Reading a receipt checks
/// nothing: whether it is genuine is the receipt validator's question.
/// </summary>
public class GooglePurchaseData
{
	public GooglePurchaseJson json;

	public GooglePurchaseData(string receipt)
	{
		json = new GooglePurchaseJson();
		if (string.IsNullOrEmpty(receipt))
		{
			return;
		}

		try
		{
			GoogleReceipt wrapper = JsonUtility.FromJson<GoogleReceipt>(receipt);
			if (wrapper == null || string.IsNullOrEmpty(wrapper.Payload))
			{
				return;
			}
			GooglePayload payload = JsonUtility.FromJson<GooglePayload>(wrapper.Payload);
			if (payload == null || string.IsNullOrEmpty(payload.json))
			{
				return;
			}
			GooglePurchaseJson purchase = JsonUtility.FromJson<GooglePurchaseJson>(payload.json);
			if (purchase != null)
			{
				json = purchase;
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning("GooglePurchaseData: could not read the receipt: " + e.Message);
		}
	}

	[Serializable]
	private class GoogleReceipt
	{
		public string Store;
		public string TransactionID;
		public string Payload;
	}

	[Serializable]
	private class GooglePayload
	{
		public string json;
		public string signature;
	}

	/// <summary>The purchase as Google Play reports it; purchaseTime is in milliseconds since 1970 (UTC).</summary>
	[Serializable]
	public class GooglePurchaseJson
	{
		public bool autoRenewing;
		public string orderId;
		public string packageName;
		public string productId;
		public long purchaseTime;
		public int purchaseState;
		public string purchaseToken;

		public DateTime GetPurchaseDateTime()
		{
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(purchaseTime);
		}
	}
}
