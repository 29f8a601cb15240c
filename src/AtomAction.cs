/*
 * String constants shared across the program: a command name and a parameter key for atom-action
 * notifications, then short keys naming fields such as army id, destination, coordinates,
 * direction, damage amount and weather. Because these are const strings, any code that reads or
 * writes these fields depends on these exact values.
 */
using UnityEngine;

//全局通用键值集合
public class AtomAction
{
	public const string CMD_NOTIFY_ATOMACTION	= "notify.atomaction";		
	public const string PARAM_ATOM_ACTIONS_ARRAY = "aaa";

	public const string CMD_KEY		= "cmd";
	public const string ARMYID_KEY 	= "armyid";
	public const string DESTID_KEY 	= "destid";
	public const string XY_KEY 		= "xy";
	public const string TIMES_KEY 	= "times";
	public const string DIR_KEY	 	= "dir";
	public const string CRITICAL_KEY = "critical";
	public const string FIRE_KEY 	= "fire";
	public const string FORMAT_KEY	= "format";
	public const string AMOUNT_KEY	= "amount";
	public const string DEAD_KEY	= "dead";
	public const string ACTED_KEY	= "acted";
	public const string CHAOS_KEY	= "chaos";
	public const string OCCUPT_KEY	= "occupt";
	public const string WEATHER_KEY	= "weather";
	public const string WINDDIR_KEY = "winddir";
	public const string SKILLRS_KEY	= "skillrs";
	public const string SHANGBING_KEY	= "sb";
	public const string QILI_KEY	= "qili";
}
