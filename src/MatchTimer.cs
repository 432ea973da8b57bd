/*
 * Shows a match time given in seconds as a minutes:seconds label on the child named TimerText.
 */
using UnityEngine;
using UnityEngine.UI;
using Unite;

public class MatchTimer : MonoBehaviour
{
    Text time;

    int minutes;
    int seconds;

    void Start()
    {
        time = transform.Find("TimerText").GetComponent<Text>();
    }

    public void UpdateMatchTime(int matchSeconds)
    {
        // For example, 125 seconds gives 2 and 5, shown as 02:05, and minutes are not capped at
        // 59.
        minutes = matchSeconds / 60;
        seconds = matchSeconds % 60;

        time.text = minutes.ToString("00") + ":" + seconds.ToString("00");
    }
}
