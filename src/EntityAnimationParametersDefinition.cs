/*
 * Reads one animation parameter entry from a string-keyed map: name, frame rate, attacks per loop,
 * comma-separated attack timings, direction count, mirror flag, and optional projectile spawn
 * offsets for eight directions written as "x,y,z". An absent key leaves its property at the
 * default (null, 0 or false), or leaves that direction without an offset entry. Timings and
 * offsets are parsed with the invariant culture, so a dot is the decimal separator whatever the
 * device locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class EntityAnimationParametersDefinition {
	
	public EntityAnimationParametersDefinition(Dictionary<string, object> definition)
	{
		// The offset dictionary must exist before Deserialize assigns direction keys into it.
		ProjectileSpawnOffsets = new Dictionary<SpriteState.DirectionOffset, Vector3>();
		
		Deserialize (definition);
	}
	
	private void Deserialize(Dictionary<string, object> definition)
	{
		object val = null;
		
		if (definition.TryGetValue("name", out val))
		{
			Name = Convert.ToString(val);
		}
		
		if (definition.TryGetValue("frames", out val))
		{
			FrameRate = Convert.ToInt32(val);
		}
		
		if (definition.TryGetValue("numAttacks", out val))
		{
			AttacksPerLoop = Convert.ToInt32(val);
		}
		
		if (definition.TryGetValue("attackTimings", out val))
		{
			string attackTimings = Convert.ToString(val);
			// Example: "0.2,0.5" becomes {0.2, 0.5}. An empty string skips the block and leaves
			// AttackTimings null, while a blank piece such as the middle of "0.2,,0.5" makes
			// Convert.ToSingle throw a FormatException.
			string[] timings = attackTimings.Split(',');
			if(attackTimings.Length>0 && timings.Length>0)
			{
				List<float> t = new List<float>();
				foreach(string time in timings)
				{
					t.Add(Convert.ToSingle(time, CultureInfo.InvariantCulture));
				}
				
				AttackTimings = t.ToArray();
			}
		}
		
		if (definition.TryGetValue("numDir", out val))
		{
			NumDirections = Convert.ToInt32(val);
		}
		
		if(definition.TryGetValue("mirrorable", out val))
		{
			Mirrorable = Convert.ToBoolean(val);
		}
		
		////------------------------------
		
		if(definition.TryGetValue("projOffR", out val))
		{
			
			// Every direction block works the same way: an empty string adds nothing, and any
			// other string is parsed by GetSpawnOffsetFromString.
			string offsetString = Convert.ToString(val);
			if(offsetString.Length>0)
			{
				ProjectileSpawnOffsets[SpriteState.DirectionOffset.Right] = GetSpawnOffsetFromString (offsetString);
			}
		}
		
//----------------------------------UPRIGHT
		if(definition.TryGetValue("projOffUR", out val))
		{
			string offsetString = Convert.ToString(val);
			if(offsetString.Length>0)
			{
				ProjectileSpawnOffsets[SpriteState.DirectionOffset.UpRight] = GetSpawnOffsetFromString (offsetString);
			}
		}
		
//----------------------------------UP
		if(definition.TryGetValue("projOffU", out val))
		{
			string offsetString = Convert.ToString(val);
			if(offsetString.Length>0)
			{
				ProjectileSpawnOffsets[SpriteState.DirectionOffset.Up] = GetSpawnOffsetFromString (offsetString);
			}
		}
		
//----------------------------------UPLEFT
		if(definition.TryGetValue("projOffUL", out val))
		{
			string offsetString = Convert.ToString(val);
			if(offsetString.Length>0)
			{
				ProjectileSpawnOffsets[SpriteState.DirectionOffset.UpLeft] = GetSpawnOffsetFromString (offsetString);
			}
		}
		
//-----------------------------------LEFT
		
		if(definition.TryGetValue("projOffL", out val))
		{
			string offsetString = Convert.ToString(val);
			if(offsetString.Length>0)
			{
				ProjectileSpawnOffsets[SpriteState.DirectionOffset.Left] = GetSpawnOffsetFromString (offsetString);
			}
		}
//------------------------------------DOWNLEFT
		if(definition.TryGetValue("projOffDL", out val))
		{
			string offsetString = Convert.ToString(val);
			if(offsetString.Length>0)
			{
				ProjectileSpawnOffsets[SpriteState.DirectionOffset.DownLeft] = GetSpawnOffsetFromString (offsetString);
			}
		}
		
		
		
//------------------------------------DOWN
		if(definition.TryGetValue("projOffD", out val))
		{
			string offsetString = Convert.ToString(val);
			if(offsetString.Length>0)
			{
				ProjectileSpawnOffsets[SpriteState.DirectionOffset.Down] = GetSpawnOffsetFromString (offsetString);
			}
		}
		
//----------------------------------- DOWNRIGHT
		if(definition.TryGetValue("projOffDR", out val))
		{
			string offsetString = Convert.ToString(val);
			if(offsetString.Length>0)
			{
				ProjectileSpawnOffsets[SpriteState.DirectionOffset.DownRight] = GetSpawnOffsetFromString (offsetString);
			}
		}
		
	}
	
	private Vector3 GetSpawnOffsetFromString(string input)
	{
		// Example: "1.5,0,-2" gives (1.5, 0, -2); "1,2" has two parts and gives Vector3.zero, and
		// a non-numeric part throws a FormatException.
		string[] offsets = input.Split(',');
		
		// Expects only X,Y,Z
		if (offsets.Length==3)
		{
			return new Vector3(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture), Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture), Convert.ToSingle(offsets[2], CultureInfo.InvariantCulture));
		}
		
		return Vector3.zero;
	}
	
	public string Name { get; set; }
	public int FrameRate { get; set; }
	public int AttacksPerLoop { get; set; }
	public float[] AttackTimings { get; set; }
	public int NumDirections { get; set; }
	public bool Mirrorable { get; set; }
	
	/// <summary>
	/// Only directions present in the data have entries; reading a missing direction through the
	/// indexer throws KeyNotFoundException.
	/// </summary>
	public Dictionary <SpriteState.DirectionOffset, Vector3> ProjectileSpawnOffsets { get; set; }

}
