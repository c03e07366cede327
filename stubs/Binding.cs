// Stands in for the game's native phone plug-in (Binding): the storage paths are local folders
// under Application.persistentDataPath ("sdcard/" inside it for the external card), the device
// model is this machine's name, and the point purchase (the in-app billing) answers unpaid: its
// screen is closed as soon as it is asked, a buy is cancelled and no points are added.
using System;
using System.IO;
using UnityEngine;

public static class Binding
{
	public static string sdcard_path;
	public static string mem_path;

	/// <summary>Points that one buy adds. It stays 0 (unpaid); only code under tests/ may set it.</summary>
	public static int paid_point = 0;

	static bool exe_open;
	static bool priritec_open;
	static int add_point;

	/// <summary>The point screen last asked for ("chk" or "buy"), null before any.</summary>
	public static string point_screen;

	public static void exe_plugin_init()
	{
		string dir = Application.persistentDataPath;
		mem_path = dir + "/";
		sdcard_path = dir + "/sdcard/";
		Directory.CreateDirectory(sdcard_path);
		exe_open = true;
	}

	public static void exe_plugin_end()
	{
		exe_open = false;
	}

	public static bool sdcard_read_chk()
	{
		return exe_open && Directory.Exists(sdcard_path);
	}

	public static string model_name_get()
	{
		return Environment.MachineName;
	}

	public static void priritec_plugin_init()
	{
		priritec_open = true;
		add_point = 0;
	}

	public static void priritec_plugin_end()
	{
		priritec_open = false;
		add_point = 0;
	}

	/// <summary>Shows the points held: nothing is bought, so nothing is added.</summary>
	public static void priritec_point_chk()
	{
		point_screen = "chk";
	}

	/// <summary>The buy screen: cancelled (unpaid) unless a test set paid_point.</summary>
	public static void priritec_point_buy()
	{
		point_screen = "buy";
		if (priritec_open) add_point += paid_point;
	}

	/// <summary>-1 once the point screen is closed; the stand-in's closes at once.</summary>
	public static int priritec_point_dialog()
	{
		return -1;
	}

	/// <summary>The points the closed screen added, handed over once.</summary>
	public static int user_priritec_point_add_get()
	{
		int p = add_point;
		add_point = 0;
		return p;
	}
}
