/*
 * Saved player state: money totals, best times, volume levels, key bindings and input options.
 */
using System;
using UnityEngine;

namespace KrutoiPovorot
{
    [Serializable] public class ProgressData { public int wallet,lifetime,selectedWheel,controlsVersion;public float bestTime;public float[] levelBestTimes=new float[3];public float music=.6f,sfx=.8f,ambience=.5f;public bool hints=true;public string leftKey="A",rightKey="D",pauseKey="Escape";public bool mouseSteering=true; }
}
