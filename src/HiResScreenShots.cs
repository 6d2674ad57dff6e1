/*
 * TakeHiResShot only sets a flag; the next Update saves a PNG in the screenshots folder under the
 * data path, named with resWidth, resHeight and the time to the second, then clears the flag, so
 * several calls before one frame give one file.
 */
using UnityEngine;
using System;
public class HiResScreenShots : MonoBehaviour {
    public int resWidth = 2550;
    public int resHeight = 3300;
    private bool takeHiResShot = false;

    public static string ScreenShotName(int width, int height) {
        return string.Format("{0}/screenshots/screen_{1}x{2}_{3}.png",
                             Application.dataPath,
                             width, height,
                             System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
    }

     void Update () {
        if (takeHiResShot) {
            Application.CaptureScreenshot(ScreenShotName(resWidth, resHeight));
            takeHiResShot = false;
        }
    }

    public void TakeHiResShot() {
        takeHiResShot = true;
    }
}
