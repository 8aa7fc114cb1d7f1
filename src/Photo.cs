/*
 * Component that holds one path string for the object it sits on.
 */
using UnityEngine;

public class Photo : MonoBehaviour
{
    public string Path;
}
