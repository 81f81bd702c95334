using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the saved crystal count on the menu's "Crystal_Score" text.
/// </summary>
public class GetCrystalUI : MonoBehaviour
{
	void Start()
	{
		UpdateMe();
	}

	public void UpdateMe()
	{
		GetComponent<Text>().text = PlayerPrefs.GetInt("CrystalScore").ToString();
	}
}
