/*
 * Shows an on-screen frame rate that survives scene loads. Frames are counted until more than
 * interval seconds pass, then fps is frames divided by the elapsed time.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
	int frames;
	float fps;
	public float interval = 0.2f;
	/// <summary>
	/// Starting at MaxValue forces a reset on the first frame, so about 0 is shown until one
	/// interval has passed.
	/// </summary>
	float time = float.MaxValue;


	void Awake()
	{
		DontDestroyOnLoad(this);
	}

	void Update()
	{
		frames ++;
		time += Time.deltaTime;

		if (time > interval)
		{
			fps = frames / time;
			time = 0.0f;
			frames = 0;
		}
	}

	void OnGUI()
	{
		GUILayout.Label("FPS: " + fps.ToString());
	}
}
