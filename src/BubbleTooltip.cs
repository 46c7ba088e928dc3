/*
 * Places a speech-bubble tooltip next to a target. It sizes the bubble sprite to the label, then
 * keeps the bubble inside the nearest parent UIPanel by shifting it or mirroring it with a
 * 180-degree rotation.
 */
using UnityEngine;
using System.Collections.Generic;

public class BubbleTooltip : MonoBehaviour {

	private GameObject Target;
	public Vector3 Position {get;set;}
	public float Height {get;set;}
	public float Width {get;set;}

    private Vector3 Pos1;
    private Vector3 Pos2;

	public bool IsAdjustHeight {get;set;}

	private Camera guiCam;
	private float objectWidth;
	private float objectHeight;
    private static float magicNum = 130.0F;

    private static List<BubbleTooltip> pList = new List<BubbleTooltip>();

    void OnDisable()
    {
        pList.Remove(this);
    }

    /// <summary>
    /// The panel's world corners are converted into the parent's local space, in the same space as
    /// pos. Index 0 is the bottom-left corner, 1 the top-left and 2 the top-right. The bubble is 20
    /// units taller than the label.
    /// </summary>
    public void ShowMessage(string text, GameObject target, Vector3 pos, Vector2 bgSize)
	{
		Target = target;
		UILabel label = transform.Find("Label").GetComponent<UILabel>();
		UISprite bubble = transform.Find("Bubble").GetComponent<UISprite>();

		label.text = text;

		guiCam = NGUITools.FindCameraForLayer(gameObject.layer);
		objectWidth = label.width;
		objectHeight = label.height + 20;
		bubble.SetDimensions((int)objectWidth,(int)objectHeight);

        Pos1 = new Vector3(0.0F,pos.y, 0.0F);
        Pos2 = new Vector3(0.0F, pos.y - 0.5f, 0.0F);

		UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
		Vector3[] corners = panel.worldCorners;

		for (int i = 0; i < 4; ++i)
		{
			Vector3 v = corners[i];
			v = transform.parent != null ? transform.parent.InverseTransformPoint(v) : v;
			corners[i] = v;
		}

		Quaternion rotation = Quaternion.identity;
        // When the bubble would pass the right edge, it moves left and up by bgSize and is
        // mirrored. The left-edge check that follows instead moves it right and up, without
        // mirroring.
        if (pos.x + bgSize.x > corners[2].x)
		{
            pos += new Vector3(-1 * bgSize.x, bgSize.y, 0);
            rotation = new Quaternion(0, 180, 0, 0);
		}

        if (pos.x - bgSize.x < corners[0].x)
        {
            pos += new Vector3(bgSize.x, bgSize.y, 0);
        }

		// If the bubble would cross the top edge, it is mirrored.
		if (pos.y + bgSize.y > corners[1].y) 
		{
			rotation = new Quaternion (0, 180, 0, 0);
		}
		gameObject.transform.localRotation = rotation;
		gameObject.transform.localPosition = pos;
	}
}
