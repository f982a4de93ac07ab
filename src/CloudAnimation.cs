using UnityEngine;

public class CloudAnimation : MonoBehaviour
{

	public Vector2 dir;
	public Material cloduMat;

	private float timeVal = 0.0f;

	// Use this for initialization
	void Start()
	{

	}

	public void ResetAndTurnoff()
	{
		// Resets the shared material's offset, so it does not keep the last scroll position.
		cloduMat.SetTextureOffset("_MainTex", Vector2.zero);
		gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update()
	{

		timeVal = Time.time;

		// Offset grows with absolute game time, not time since enabling, so scrolling does not
		// restart on re-enable.
		cloduMat.SetTextureOffset("_MainTex", dir * timeVal);
	}
}
