/*
 * Scales this RectTransform down uniformly on enable, in edit mode too, so its width fits its
 * parent's; it never scales above 1.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent (typeof (RectTransform))]
public class UIScaleObject : MonoBehaviour
{
	public void OnEnable()
	{
        float width = gameObject.GetComponent<RectTransform>().rect.width;
        float parentWidth = transform.parent.gameObject.GetComponent<RectTransform>().rect.width;

        transform.localScale = Vector3.Min(Vector3.one,Vector3.one * (parentWidth/width));
	}
}
