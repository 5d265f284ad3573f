using UnityEngine;

/// <summary>
/// The logging hooks have empty bodies, so calls to them produce no output.
/// </summary>
public class D : MonoBehaviour
{
 public static void Log(string text)
 {
 }
 
 public static void Log(int text)
 {
 }

 public static void LogWarning(string text)
 {
 }
 
 public static void LogError(string text)
 {
 }
   
}
