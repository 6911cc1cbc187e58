using UnityEngine;
using System.Collections.Generic;

public struct DogtagData
{
	public int level;
	public List<int> places;

	/// <summary>
	/// Writes the level first, then each place after a comma, so level 3 with places 1 and 2 gives
	/// "3,1,2".
	/// </summary>
	public override string ToString ()
	{
		string str = level.ToString();
		foreach(int i in places){
			str += "," + i.ToString();
		}
		return str;
	}
	
	/// <summary>
	/// Appends to places without clearing it, so places must already be a list.
	/// </summary>
	public void FromString(string s){
		char[] separators = {','};
		string[] parts=s.Split(separators);
		level=int.Parse(parts[0]);
		
		for(int i=1;i<parts.Length;i++){
			places.Add(int.Parse(parts[i]));
		}
	}
}
