using UnityEngine;

public class ClickToHide : MonoBehaviour
{

	private float enableTime;

	// Use this for initialization
	void OnEnable()
	{

		enableTime = Time.time;

	}

	// Update is called once per frame
	void Update()
	{
		// Ignores input for 0.15 seconds after enabling, so the press that opened the overlay does
		// not close it again.
		if (Time.time - enableTime > 0.15f)
		{
			if (Input.anyKey || Input.GetMouseButtonDown(0))
			{

				// Hides the parent, so this object must sit under the overlay root.
				transform.parent.gameObject.SetActive(false);

			}
		}

	}
}
