/*
 * On Space, logs the longest common directory that the utility computes for the path list set in
 * the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestLongestCommonDirectory : MonoBehaviour
{
    public List<string> directories;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
            Debug.Log("Directory: " + Utilities.LongestCommonDirectory(directories));
    }
}
