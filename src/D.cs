using UnityEngine;

/// <summary>
/// The logging hooks hand their text on to the engine's Debug log.
/// </summary>
public class D : MonoBehaviour
{
 public static void Log(string text)
 {
  Debug.Log(text);
 }
 
 public static void Log(int text)
 {
  Debug.Log(text);
 }

 public static void LogWarning(string text)
 {
  Debug.LogWarning(text);
 }
 
 public static void LogError(string text)
 {
  Debug.LogError(text);
 }
   
}
