/*
 * Serves a fixed, ordered list of gameplay tips one at a time. It remembers how many have been
 * shown across sessions under the PlayerPrefs key LastHint. Load fills the list and restores that
 * position, so it must run before GetNextHint, which otherwise returns string.Empty. Reset rewinds
 * to the first tip.
 */
using UnityEngine;
using System.Collections.Generic;

public class HintManager : MonoBehaviour
{
    /// <summary>
    /// Filled only by Load, and each call appends all eleven hints again.
    /// </summary>
    private static List<string> hints = new List<string>();

    public static int lastHint = 0;

    public static void Load()
    {
        hints.Add("Welcome to your first game. Start off by bunching groups of your units together to create a bullet storm against on-comming enemy units.");
        hints.Add("You can rotate the board by holding the RMB and moving the mouse or using Arrow Keys. Use the scroll wheel or [ & ] to zoom in and out.");
        hints.Add("Don't waste all of your cubes on expensive units too early. Strength in numbers is the way to go!");
        hints.Add("Manually target enemy units by selecting your unit and clicking on an enemy within its range.");
        hints.Add("You earn less score per Cubeman killed the closer that Cuebeman is to your base. For maximum scores, kill them as close to their base as possible.");
        hints.Add("You can move your Cubemen around by clicking on them and then clicking a new valid spot. They will automatically start walking there if the position is valid.");
        hints.Add("Send Cubemen to collect Packages that drop in the level. Use a package by clicking on it's icon on the right of the interface. Defense Levels Only.");
        hints.Add("During the Next Wave Countdown, you can click the Waver Counter Icon to send in the next wave ahead of time. Defense Levels Only.");
        hints.Add("Click on the GameSpeed Icon on the bottom right of the interface to set the game speed between Slow, Normal & Fast. Defense Levels Only.");
        hints.Add("Click on the Camera View icon on the bottom right of the interface to switch between the 3D & Top Down Camera view.");
        hints.Add("When in Top Down Camera view, use your Scroll wheel to zoom in and out. When zoomed in, use your Right Mouse Button to move the camera.");

        // The default of 0 starts a first run at the first hint.
        lastHint = PlayerPrefs.GetInt("LastHint", 0);
    }

    public static void Save()
    {
        PlayerPrefs.SetInt("LastHint", lastHint);
    }

    public static void Reset()
    {
        lastHint = 0;
        PlayerPrefs.SetInt("LastHint", lastHint);
    }

    /// <summary>
    /// Returns the hint at lastHint in upper case, advances the position and saves it at once. For
    /// example, with lastHint at 10 it returns the eleventh hint and sets lastHint to 11. After
    /// that every call returns string.Empty until Reset.
    /// </summary>
    public static string GetNextHint()
    {
        if (lastHint < hints.Count)
        {
            string hint = hints[lastHint];

            lastHint++;

            Save();

            return hint.ToUpper();
        }
        else
            return string.Empty;
    }
}
