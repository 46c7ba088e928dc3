/*
 * On click, loads the BubbleTooltip prefab, adds it under UIRoot and shows a "test" message placed
 * by this button's local position and its UISprite size.
 */
using UnityEngine;

public class ClickBtn : MonoBehaviour
{
	public Transform UIRoot;

	// Use this for initialization
	void Start () {
		SetEvent();
	}

	public void SetEvent()
	{
		UIEventListener.Get(gameObject).onClick = SetBubble;
	}

	public void SetBubble(GameObject go)
	{
		GameObject refab = Resources.Load("UI/BubbleTooltip") as GameObject;
		var bubbleObj = NGUITools.AddChild(UIRoot.gameObject, refab);
		var localPos = this.transform.localPosition;

		var sprite = this.transform.GetComponent<UISprite>();
		var localScale = sprite.localSize;


		bubbleObj.GetComponent<BubbleTooltip>().ShowMessage("test", bubbleObj, localPos, localScale);
	}


}
