/*
 * Each frame, checks whether the chosen key, Escape or Return, was released and, if so, sends the
 * named message to a target object or to every object in its hierarchy. This GameObject is passed
 * as the argument. Objects without a matching method are skipped.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Button Message Key")]
public class UIKeyButtonMessage : MonoBehaviour
{
	public enum Trigger
	{
		OnKeyEscape,
        OnKeyReturn,
	}

	public GameObject target;
	public string functionName;

	/// <summary>
	/// What kind of key will set off the proper OnClick() notification.
	/// </summary>

	public Trigger trigger = Trigger.OnKeyEscape;
	public bool includeChildren;

	private void Update ()
	{
        if ((trigger == Trigger.OnKeyEscape) && Input.GetKeyUp(KeyCode.Escape))
		{
			Send();
		}

        if ((trigger == Trigger.OnKeyReturn) && Input.GetKeyUp(KeyCode.Return))
        {
            Send();
        }
	}

	/// <summary>
	/// Send out the OnClick notification.
	/// </summary>

	private void Send ()
	{
		// Nothing is sent when no function name is set.
		if (string.IsNullOrEmpty(functionName)) return;

		if (target == null)
		{
			// The fallback is written back to the field and kept for later sends.
			target = gameObject;
		}

		if (includeChildren)
		{
            // The result includes the target's own Transform, so the target also receives the
            // message.
            Transform[] transforms = target.GetComponentsInChildren<Transform>();

            for (int i = 0, imax = transforms.Length; i < imax; ++i)
            {
                Transform t = transforms[i];
                t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
            }
		}
		else
		{
			target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
