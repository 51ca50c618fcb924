/*
 * Draws a frame-rate and memory readout in yellow across a strip at the top of the screen. Update
 * smooths the frame time, and OnGUI reads it.
 */
using UnityEngine;
using UnityEngine.Profiling;

public class TFPSDisplay : MonoBehaviour
{



	float deltaTime = 0.0f;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Moves a tenth of the way toward each new frame time; for example, 0.020 moving toward
		// 0.030 gives 0.021.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
	}

    private void OnGUI()
    {
        int w = Screen.width, h = Screen.height;


        GUIStyle style = new GUIStyle();



        
        // The strip height and the font size are both 5% of the screen height, for example 40
        // pixels on an 800-pixel screen.
        Rect rect = new Rect(0, 0, w, h*5/100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 5 / 100;
        style.normal.textColor = Color.yellow;

        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;

        string mem = string.Format("{0:0.00}Mb", Profiler.GetTotalAllocatedMemoryLong() / 1048576.0f);
        string text = string.Format("{0:0.} FPS {1}", fps, mem);

        GUI.Label(rect, text, style);
    }
}
