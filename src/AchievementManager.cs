/*
 * Keeps the game's achievements in three static Hashtables that share the same id strings as keys:
 * an unlock value, a display name and a description. Setup must run first. It registers each id
 * with value 0, then calls Load, which builds the alphabetical id list and overlays any values
 * read back from PlayerPrefs. Award moves a value from 0 to 1 and saves the whole table at once
 * through Save. Check, Awarded, CountAll and the name and description lookups only read this
 * shared state.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class AchievementManager
{
 
 #region DATA
 /// <summary>
 /// Unlock value per id, stored boxed as object. 0 means not earned, and Award only ever writes 1.
 /// Every reader converts the value with Convert.ToInt32.
 /// </summary>
 public static Hashtable achievements  = new Hashtable();
 public static Hashtable achievementName  = new Hashtable();
 public static Hashtable achievementDesc  = new Hashtable();
 	
 public static List<string> achievementQueue = new List<string>();
 /// <summary>
 /// Filled by Load. CountAll and ClearAll walk this list rather than the Hashtable, so they see no
 /// ids until Setup has run.
 /// </summary>
 public static List<string> achievementsSorted = new List<string>();
 
 /// <summary>
 /// Set only by ClearAll, and held true only while it zeroes and rewrites the table.
 /// </summary>
 public static bool processing = false;
 #endregion
 
 #region SETUP
 /// <summary>
 /// Hashtable.Add throws on a key that is already present, so running the registrations twice would
 /// fail. This flag makes repeat calls return at once.
 /// </summary>
 static bool doneSetup = false;
 public static void Setup()
 {
  // Aleady setup
  if(doneSetup) return;
  doneSetup = true;

  achievements.Add("FIRST_BRONZE", 0);
  achievementName.Add("FIRST_BRONZE", "SCOUT");
  achievementDesc.Add("FIRST_BRONZE", "FIRST TIME YOU EARN A BRONZE MEDAL");
  
  achievements.Add("FIRST_SILVER", 0);
  achievementName.Add("FIRST_SILVER", "TROOPER");
  achievementDesc.Add("FIRST_SILVER", "FIRST TIME YOU EARN A SILVER MEDAL");
  
  achievements.Add("FIRST_GOLD", 0);
  achievementName.Add("FIRST_GOLD", "IRONHIDE");
  achievementDesc.Add("FIRST_GOLD", "FIRST TIME YOU EARN A GOLD MEDAL");
  
  achievements.Add("FIRST_PLATINUM", 0);
  achievementName.Add("FIRST_PLATINUM", "THUMPER");
  achievementDesc.Add("FIRST_PLATINUM", "FIRST TIME YOU EARN A PLATINUM MEDAL");

  achievements.Add("PLATINUM_5", 0);
  achievementName.Add("PLATINUM_5", "MEDAL MASTER");
  achievementDesc.Add("PLATINUM_5", "EARN 5x PLATINUM MEDALS");
  
  achievements.Add("MULTIPLIER_2", 0);
  achievementName.Add("MULTIPLIER_2", "HOT SHOT");
  achievementDesc.Add("MULTIPLIER_2", "FIRST TIME YOU EARN A 2x MULTIPLIER");
  
  achievements.Add("MULTIPLIER_4", 0);
  achievementName.Add("MULTIPLIER_4", "SUPER SHOT");
  achievementDesc.Add("MULTIPLIER_4", "FIRST TIME YOU EARN A 4x MULTIPLIER");
  
  achievements.Add("MULTIPLIER_5", 0);
  achievementName.Add("MULTIPLIER_5", "BLASTER");
  achievementDesc.Add("MULTIPLIER_5", "FIRST TIME YOU EARN A 5x MULTIPLIER");

  achievements.Add("MULTIPLIER_7", 0);
  achievementName.Add("MULTIPLIER_7", "SUPER BLASTER");
  achievementDesc.Add("MULTIPLIER_7", "FIRST TIME YOU EARN A 7x MULTIPLIER");
  
  achievements.Add("MULTIPLIER_10", 0);
  achievementName.Add("MULTIPLIER_10", "DESTROYER");
  achievementDesc.Add("MULTIPLIER_10", "FIRST TIME YOU EARN A 10x MULTIPLIER");

  achievements.Add("FIRST_WIN", 0);
  achievementName.Add("FIRST_WIN", "MAESTRO");
  achievementDesc.Add("FIRST_WIN", "FIRST TIME YOU WIN A DEFENSE GAME");
  
  achievements.Add("FIRST_WIN_S", 0);
  achievementName.Add("FIRST_WIN_S", "SKIR-MAESTRO");
  achievementDesc.Add("FIRST_WIN_S", "FIRST TIME YOU WIN A SKIRMISH GAME");

  achievements.Add("FIRST_WIN_IM", 0);
  achievementName.Add("FIRST_WIN_IM", "INDIE MAYHEM-MAESTRO");
  achievementDesc.Add("FIRST_WIN_IM", "FIRST TIME YOU WIN AN INDIVIDUAL MAYHEM GAME");
  
  achievements.Add("FIRST_WIN_TM", 0);
  achievementName.Add("FIRST_WIN_TM", "TEAM MAYHEM-MAESTRO");
  achievementDesc.Add("FIRST_WIN_TM", "FIRST TIME YOU WIN A TEAM MAYHEM GAME");

  achievements.Add("WIN_ALL_LEVELS", 0);
  achievementName.Add("WIN_ALL_LEVELS", "CUBEMEN MASTER");
  achievementDesc.Add("WIN_ALL_LEVELS", "PLAY & WIN ALL DEFENSE LEVELS");

  achievements.Add("KILLS_00025", 0);
  achievementName.Add("KILLS_00025", "HUNTER");
  achievementDesc.Add("KILLS_00025", "KILL 25 ENEMY TROOPS");

  achievements.Add("KILLS_00250", 0);
  achievementName.Add("KILLS_00250", "MARKSMAN");
  achievementDesc.Add("KILLS_00250", "KILL 250 ENEMY TROOPS");

  achievements.Add("KILLS_01500", 0);
  achievementName.Add("KILLS_01500", "HITMAN");
  achievementDesc.Add("KILLS_01500", "KILL 1500 ENEMY TROOPS");

  achievements.Add("KILLS_05000", 0);
  achievementName.Add("KILLS_05000", "SPEARHEAD");
  achievementDesc.Add("KILLS_05000", "KILL 5000 ENEMY TROOPS");
  
  achievements.Add("KILLS_10000", 0);
  achievementName.Add("KILLS_10000", "BULLDOZER");
  achievementDesc.Add("KILLS_10000", "KILL 10000 ENEMY TROOPS");

  achievements.Add("KILLS_50000", 0);
  achievementName.Add("KILLS_50000", "WARRIOR LEGEND");
  achievementDesc.Add("KILLS_50000", "KILL 50000 ENEMY TROOPS");

  achievements.Add("EARN_0050", 0);
  achievementName.Add("EARN_0050", "CUBEMAN");
  achievementDesc.Add("EARN_0050", "EARN 50 CUBES");

  achievements.Add("EARN_0150", 0);
  achievementName.Add("EARN_0150", "CUBEISM");
  achievementDesc.Add("EARN_0150", "EARN 150 CUBES");

  achievements.Add("EARN_0500", 0);
  achievementName.Add("EARN_0500", "CUBEIST");
  achievementDesc.Add("EARN_0500", "EARN 500 CUBES");
  
  achievements.Add("EARN_1500", 0);
  achievementName.Add("EARN_1500", "CUBE MOGAL");
  achievementDesc.Add("EARN_1500", "EARN 1500 CUBES");
  
  achievements.Add("EARN_5000", 0);
  achievementName.Add("EARN_5000", "CUBE MASTER");
  achievementDesc.Add("EARN_5000", "EARN 5000 CUBES");

  achievements.Add("EARN_10000", 0);
  achievementName.Add("EARN_10000", "CUBE MASTER 10k");
  achievementDesc.Add("EARN_10000", "EARN 10,000 CUBES");

  achievements.Add("EARN_25000", 0);
  achievementName.Add("EARN_25000", "CUBE MASTER 25k");
  achievementDesc.Add("EARN_25000", "EARN 25,000 CUBES");

  achievements.Add("EARN_50000", 0);
  achievementName.Add("EARN_50000", "CUBE MASTER 50k");
  achievementDesc.Add("EARN_50000", "EARN 50,000 CUBES");

  achievements.Add("EARN_90000", 0);
  achievementName.Add("EARN_90000", "CUBE MASTER 90k");
  achievementDesc.Add("EARN_90000", "EARN 90,000 CUBES");

  achievements.Add("BUY_050", 0);
  achievementName.Add("BUY_050", "STOREMAN");
  achievementDesc.Add("BUY_050", "BUY 50 CUBEMEN");

  achievements.Add("BUY_150", 0);
  achievementName.Add("BUY_150", "QUATERMASTER");
  achievementDesc.Add("BUY_150", "BUY 150 CUBEMEN");

  achievements.Add("BUY_500", 0);
  achievementName.Add("BUY_500", "Q.MASTER PRO");
  achievementDesc.Add("BUY_500", "BUY 500 CUBEMEN");
  
  achievements.Add("BUY_900", 0);
  achievementName.Add("BUY_900", "Q.MASTER ELITE");
  achievementDesc.Add("BUY_900", "BUY 900 CUBEMEN");

  achievements.Add("BONUS_010", 0);
  achievementName.Add("BONUS_010", "PICKUP MAN");
  achievementDesc.Add("BONUS_010", "COLLECT 10 BONUSES");
  
  achievements.Add("BONUS_050", 0);
  achievementName.Add("BONUS_050", "PICKUP ARTIST");
  achievementDesc.Add("BONUS_050", "COLLECT 50 BONUSES");

  achievements.Add("BONUS_100", 0);
  achievementName.Add("BONUS_100", "PICKUP MASTER");
  achievementDesc.Add("BONUS_100", "COLLECT 100 BONUSES");
 
  achievements.Add("BONUS_150", 0);
  achievementName.Add("BONUS_150", "PICKUP ALMIGHTY");
  achievementDesc.Add("BONUS_150", "COLLECT 150 BONUSES");

  achievements.Add("BONUS_D_020", 0);
  achievementName.Add("BONUS_D_020", "PICKUP DESTROYER");
  achievementDesc.Add("BONUS_D_020", "COLLECT 50 DESTROY BONUSES");

  achievements.Add("BONUS_H_020", 0);
  achievementName.Add("BONUS_H_020", "PICKUP HEALER");
  achievementDesc.Add("BONUS_H_020", "COLLECT 50 HEAL BONUSES");

  achievements.Add("BONUS_F_020", 0);
  achievementName.Add("BONUS_F_020", "PICKUP FREEZER");
  achievementDesc.Add("BONUS_F_020", "COLLECT 50 FREEZE BONUSES");
 
  achievements.Add("BONUS_D_050", 0);
  achievementName.Add("BONUS_D_050", "BONUS DESTROYER");
  achievementDesc.Add("BONUS_D_050", "COLLECT 50 DESTROY BONUSES");

  achievements.Add("BONUS_H_050", 0);
  achievementName.Add("BONUS_H_050", "BONUS HEALER");
  achievementDesc.Add("BONUS_H_050", "COLLECT 50 HEAL BONUSES");

  achievements.Add("BONUS_F_050", 0);
  achievementName.Add("BONUS_F_050", "BONUS FREEZER");
  achievementDesc.Add("BONUS_F_050", "COLLECT 50 FREEZE BONUSES");

  // Runs last so that achievementsSorted sees every registered id and saved values overwrite the
  // zero defaults.
  Load();
 }
 #endregion

 #region BASIC FUNCTIONS
 
 /// <summary>
 /// Sums the stored values over the sorted ids. With values of 0 or 1 this is the number earned;
 /// for example, three ids at 1 give 3.
 /// </summary>
 public static int CountAll()
 {
  int count = 0;
  foreach(string name in achievementsSorted){
   count+=System.Convert.ToInt32(achievements[name]);
  }
  return count;
 }
 
 public static void ClearAll()
 {
  processing = true;
  
  string save = string.Empty;
  // Builds the same KEY:value, text that Load parses, with every value 0, so the stored record is
  // replaced rather than removed.
  foreach(string name in achievementsSorted){
   achievements[name] = 0;
   save+= name +":"+ 0 +",";
  }
  PlayerPrefs.SetString("ache", fileIO.Encrypt(save));

  processing = false;
 }
 
 /// <summary>
 /// Reach this only through Setup, whose flag limits it to one run. Each call appends every id to
 /// achievementsSorted again.
 /// </summary>
 public static void Load(){
  foreach(DictionaryEntry entry in achievements){
   achievementsSorted.Add(entry.Key.ToString());
  }
  achievementsSorted.Sort();

  // With no saved record, every achievement keeps the 0 that Setup gave it.
  if(!PlayerPrefs.HasKey("ache")){
   D.Log("No Achievement Settings File Found!");
   return;
  }
  
  // The decrypted text looks like "FIRST_GOLD:1,KILLS_00025:0,". Splitting on the comma leaves an
  // empty piece at the end, which the length test skips.
  string[] split = fileIO.Decrypt(PlayerPrefs.GetString("ache")).Split(","[0]);
  foreach(string str in split){
   if(str.Length > 0){
    string[] vars = str.Split(":"[0]);
    // A saved id that Setup never registered is still added by this indexer. It is absent from
    // achievementsSorted, so CountAll and ClearAll skip it, while Save writes it back.
    achievements[vars[0]] = System.Convert.ToInt32(vars[1]);
   }
  }
 }
 
 /// <summary>
 /// Writes the whole table in Hashtable enumeration order, not the sorted order ClearAll uses. Load
 /// reads entries one by one and does not depend on their order.
 /// </summary>
 public static void Save(){
  string save = string.Empty;
  foreach(DictionaryEntry entry in achievements){
   save+= string.Format("{0}:{1},", entry.Key, entry.Value);
  }
  PlayerPrefs.SetString("ache", fileIO.Encrypt(save));
 }

 public static bool Check(string id)
 {
  // An unknown id reads as null from the Hashtable, and Convert.ToInt32(null) gives 0, so this
  // returns false instead of throwing.
  return System.Convert.ToInt32(achievements[id])!=0;
 }
 
 /// <summary>
 /// Returns true only on the change from 0 to 1, so a caller can show an unlock once. Unknown or
 /// already earned ids return false, and nothing is saved.
 /// </summary>
 public static bool Award(string id)
 {
  if(achievements.ContainsKey(id)){
   if(System.Convert.ToInt32(achievements[id])==0){
    achievements[id] = 1;
    Save();
    return true;
   }
  }
  return false;
 }
 
 public static bool Awarded(string id)
 {  
  // Stricter than Check: a stored value of 2 from saved data passes Check but fails this test.
  if(Check(id)) return System.Convert.ToInt32(achievements[id])==1; else return false;
 }
 
 public static string GetName(string id) {
  // Falls back to the id itself, so a caller always gets some text to display.
  if(achievementName.Contains(id)) return achievementName[id].ToString(); else return id; }
 
 public static string GetDesc(string id) {
  // Uses the same fallback as GetName and returns the id when no description is registered.
  if(achievementDesc.Contains(id)) return achievementDesc[id].ToString(); else return id; }
 #endregion
 
}
