/*
 * Holds static timers for master, song, SFX and map time, plus a delta time, which Initialize sets
 * to zero.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TimeManager {

    static float _masterTime;
    static float _songTime;
    static float _sfxTime;
    static float _mapTime;
    static float _deltaTime;
    
    void Initialize()
    {
        _masterTime = 0;
        _songTime = 0;
        _sfxTime = 0;
        _mapTime = 0;
        _deltaTime = 0;
    }
}
