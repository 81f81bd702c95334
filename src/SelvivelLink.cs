/*
 * Opens a fixed web address in the browser when the button is clicked.
 */
using UnityEngine;
public class SelvivelLink : MonoBehaviour 
{
	public void LinkToSelvivel()
	{
		Application.OpenURL ("http://www.selvivel.example");
	}
}
