/*
 * Deletes the file at the inspector-set path whenever Space is pressed; File.Delete does nothing
 * if the file does not exist.
 */
using System.IO;
using UnityEngine;

public class DeleteFile : MonoBehaviour
{
    public string path;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Space)) {
            File.Delete(path);
        }
    }
}
