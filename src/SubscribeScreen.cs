using UnityEngine;

/// <summary>
/// The subscription screen of SubscribeLocation, made from the prefab that the screen data names.
/// Init hands the screen's products to its buttons (the second one compared against the first), and
/// a button asks it to buy its product.
/// </summary>
public class SubscribeScreen : MonoBehaviour
{
	public Canvas Canvas;

	private SubscribeScreenData _data;

	public void Init(SubscribeScreenData data)
	{
		_data = data;

		SubscribeButton[] buttons = GetComponentsInChildren<SubscribeButton>(true);
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].SubscribeScreen = this;
		}

		if (_data == null)
		{
			return;
		}

		if (buttons.Length > 0)
		{
			buttons[0].InitButton(_data.Product1, null);
		}
		if (buttons.Length > 1)
		{
			buttons[1].InitButton(_data.Product2, _data.Product1);
		}
	}

	/// <summary>Asks the store for the subscription; the store answers through RemoteManager's purchase events.</summary>
	public void DoSubscription(string productId)
	{
		if (string.IsNullOrEmpty(productId))
		{
			return;
		}

		Managers.RemoteManager.PurchaseSubscription(productId);
	}
}
