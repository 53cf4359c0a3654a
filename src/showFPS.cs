/*
 * Shows an averaged frame rate while ShowFPS is set. Each frame adds timeScale/deltaTime, and the
 * label shows the mean after at least half a second and 10 frames, or at once when the mean drops
 * below 15. For example, 30 frames at deltaTime 1/60 and timeScale 1 give accum 1800 and "60.00
 * FPS".
 */
using UnityEngine;

public class showFPS : MonoBehaviour
{
    public bool ShowFPS;
    public UILabel FpsLabel;
    float accum = 0;
    float timeleft;
    float UpdateInterval = 0.5f; 
    int frameCount = 0;
    int count = 0;
    void Start()
    {
        timeleft = UpdateInterval;
        FpsLabel.text = "0 FPS";
    }

    void Update()
    {
        if (ShowFPS)
        {
            timeleft -= Time.deltaTime;
            // The timeScale weighting means paused frames, with timeScale 0, add nothing and pull
            // the average down.
            accum += (Time.timeScale / Time.deltaTime);
            ++frameCount;
            ++count;
            var fps = accum / frameCount;
            if ((timeleft <= 0.0 && count >= 10) || fps < 15)
            {
                FpsLabel.text = (accum / frameCount).ToString("f") + " FPS";
                timeleft = UpdateInterval;
                accum = 0.0f;
                frameCount = 0;
                count = 0;
            }
        }
    }
}
