using UnityEngine;
using System;

public class FlushLabel : MonoBehaviour {
    public UILabel label;
    [NonSerialized]
    public ulong number;
    [NonSerialized]
    public string info;
    private Vector3 targetPos;

    public float positionDuration = 0.75f;
    public float alphaDuration = 2.0f;

    // Use this for initialization
    void Start () {
        if(string.IsNullOrEmpty(info))
        {
            label.text = GameTools.FormatNum(number);
        }
        else
        {
            label.text = info;
        }
        // Floats the label 300 units upward while it fades toward 0.2 alpha over a longer time.
        targetPos = transform.localPosition + Vector3.up * 300;
        TweenPosition.Begin(this.gameObject, positionDuration, targetPos);
        TweenAlpha.Begin(this.gameObject, alphaDuration, 0.2f);
    }

    // Update is called once per frame
    void Update () {
        // The position tween ends at targetPos, so the label is destroyed after about
        // positionDuration, before the fade finishes.
        if(Vector3.Distance(this.transform.localPosition, targetPos) < 5) {
            Destroy(this.gameObject);
        }
    }
}
