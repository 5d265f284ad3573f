/*
 * Saves and loads level and placeable data as encrypted text, reads plain-text wave data, and
 * lists level files. Saves write one Base64 line of Rijndael ciphertext under
 * Application.dataPath/Resources, and loads read those folders back through Resources.Load and
 * Decrypt. The static path is set lazily by SetPath on the first save, delete or listing.
 */
using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class fileIO {
	
	// > CRAPPY OBFUSCATION TO STOP EASY CHEATING
	
	private static string initVector 	= "1234567812345678";
	/// <summary>
	/// Encrypt and Decrypt both use these as ASCII bytes; changing either one makes files saved
	/// earlier decrypt to an empty string.
	/// </summary>
	private static string secretKey 	= "12345678123456781234567812345678";

	private static string 	path	= string.Empty;
	
	// > PRIVATE
	
	private static void SetPath() {
		
		path 			= Application.dataPath;
		
	}
	
	private static bool Exists(string filename) {
    	return File.Exists(filename);
	}
	
	// > LEVELS
	
	public static void SaveLevel(string lname, string data){
		
		// path is empty until the first call here or in another file-system method fills it.
		if (path == string.Empty) SetPath();
		
		string fullPath = string.Empty;
		
		// ".txt" found anywhere in the name counts as having the extension; otherwise it is
		// appended.
		if (lname.Contains(".txt")) {
			fullPath 	= path+"/Resources/Levels/"+lname;
		} else {
			fullPath 	= path+"/Resources/Levels/"+lname+".txt";
		}
		
		// Overwrites any existing file; the trailing newline from WriteLine is whitespace, which
		// FromBase64String ignores when the file is loaded.
		StreamWriter 	file 	= new StreamWriter(fullPath);
		
		string enc = Encrypt(data);
		
		file.WriteLine(enc);
		file.Close();
		file = null;
		
	}

	public static string LoadLevel(string lname){
		
		string s 	= string.Empty;
		
		// Resources.Load takes paths without an extension, so the name is cut at the first ".txt".
		int a = lname.IndexOf(".txt");
		
		if (a > -1) {
			lname = lname.Substring(0, a);
		}
		
		TextAsset file = Resources.Load("Levels/"+lname) as TextAsset;
		
		if (file) {
			
			s = Decrypt(file.text);
			
		} else {
			
			D.Log("Cant find 'Levels/"+lname+"' data from Resources!");
			
		}
		
		return s;
		
	}
	
	/// <summary>
	/// Mayhem always uses one fixed file; otherwise the chain is the named file, then a default for
	/// the spawn count, then a test file. Wave text is returned without decryption.
	/// </summary>
	public static string LoadWaves(string lname, int spawnCount) {
		
		TextAsset file = null;
		
		if (GameManager.settings.opt_playMode == PlayModes.Mayhem) {
			
			file = Resources.Load("Waves/_Mayhem_1") as TextAsset;
			
		} else {

			file = Resources.Load("Waves/"+lname) as TextAsset;
			
			if (file == null) {
				file = Resources.Load("Waves/_Default_"+spawnCount) as TextAsset;
			}
			
			if (file == null) {
				file = Resources.Load("Waves/_test_waves") as TextAsset;
			}
			
		}
		
		return file.text;
		
	}
	
	public static bool SavePlaceable(string lname, string data){

		if (path == string.Empty) SetPath();
		
		string fullPath = string.Empty;
		
		if (lname.Contains(".txt")) {
			fullPath 	= path+"/Resources/Placeable/"+lname;
		} else {
			fullPath 	= path+"/Resources/Placeable/"+lname+".txt";
		}
		
		StreamWriter 	file 	= new StreamWriter(fullPath);
		
		string enc = Encrypt(data);
		
		file.WriteLine(enc);
		file.Close();
		file = null;
		
		return true;
		
	}
	
	/// <summary>
	/// The name goes to Resources.Load as given, without the ".txt" stripping LoadLevel does; a
	/// missing asset gives an empty string.
	/// </summary>
	public static string LoadPlaceable(string lname){
		
		string s 	= string.Empty;
		
		TextAsset file = Resources.Load("Placeable/"+lname) as TextAsset;
		
		if (file != null) {
			
			s = Decrypt(file.text);
			
		}
		
		return s;
	}

	public static void DeletePlaceable(string lname){

		if (path == string.Empty) SetPath();
		
		string fullPath = path+"/Resources/Placeable/"+lname;
		
		if (!lname.Contains(".txt")) fullPath += ".txt";
		
		if (Exists(fullPath)) File.Delete(fullPath);

	}
	
	public static FileInfo[] levelList;
	
	/// <summary>
	/// Reads the file system rather than Resources, listing only .txt files directly in the Levels
	/// folder into levelList.
	/// </summary>
	public static void GetLevels() {
		
		if (path == string.Empty) SetPath();
		
		DirectoryInfo info = new DirectoryInfo( path+"/Resources/Levels" );
		
		levelList = info.GetFiles("*.txt", SearchOption.TopDirectoryOnly);
		
	}
	
	// > ENCRYPTION
	
	public static string Encrypt(string data) {

		// Empty input returns an empty string rather than ciphertext.
		if (data.Length < 1) return string.Empty;
		
		Rijndael rijn	= Rijndael.Create();
		rijn.Padding	= PaddingMode.PKCS7;
		
	    byte[] key 		= Encoding.ASCII.GetBytes(secretKey);
	    byte[] iv 		= Encoding.ASCII.GetBytes(initVector);
		
		// Encoding.Unicode gives two bytes per character, and Decrypt must decode with the same
		// encoding.
		byte[] clear 	= System.Text.Encoding.Unicode.GetBytes(data);
		
		MemoryStream ms = new MemoryStream();
		CryptoStream cs = new CryptoStream(ms, rijn.CreateEncryptor(key, iv), CryptoStreamMode.Write);
		cs.Write(clear, 0, clear.Length);
		cs.FlushFinalBlock();
		cs.Close();
		
		byte[] encrypted = ms.ToArray();
		ms.Close();
		ms = null;
		cs = null;
		
		return System.Convert.ToBase64String(encrypted);
		
	}
	
	/// <summary>
	/// Any failure, whether bad Base64, input under 8 bytes, or a wrong key or padding, is caught
	/// and returns an empty string, the same result as a missing file.
	/// </summary>
	public static string Decrypt(string data) {
		
		if (data.Length < 1) return string.Empty;
		
		string ret			= string.Empty;
		byte[] encrypted	= null;
		
		try {
		
			encrypted 		= System.Convert.FromBase64String(data);
			
			if (encrypted.Length < 8) {
				throw new System.ArgumentException("Invalid input data");
			}
			
			Rijndael rijn	= Rijndael.Create();
			rijn.Padding	= PaddingMode.PKCS7;
			
		    byte[] key 		= Encoding.ASCII.GetBytes(secretKey);
		    byte[] iv 		= Encoding.ASCII.GetBytes(initVector);
			
			MemoryStream ms = new MemoryStream();
			CryptoStream cs = new CryptoStream(ms, rijn.CreateDecryptor(key, iv), CryptoStreamMode.Write);
			cs.Write(encrypted, 0, encrypted.Length);
			cs.FlushFinalBlock();
			cs.Close();
			
			byte[] decrypted = ms.ToArray();
			ms.Close();
			ms = null;
			cs = null;

			ret = System.Text.Encoding.Unicode.GetString(decrypted);
		
		} catch  {

		}

		return ret;
		
	}
	
}
