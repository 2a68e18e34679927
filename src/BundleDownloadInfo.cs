using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The download manifest: which puzzle groups beyond the packaged ones, and which special packs,
/// can be downloaded as asset bundles. The server's JSON is one object:
/// "base_info" {json_file_version, latest_downloadable_group, latest_special_group},
/// "groups" [{group_number, bundle_version, size_in_kb, groups_until_unlock, skip_timer, message}],
/// "special_groups" [{group_number, bundle_version, size_in_kb, group_name, description,
/// texture_path}]. Group numbers are one-based; "groups" lists only groups that are not packaged.
/// </summary>
public class BundleDownloadInfo
{
	private const string SONGZ_DOWNLOAD_DIR = "http://cdn-access.example/songz/";
	private const string MOVIEZ_DOWNLOAD_DIR = "http://cdn-access.example/moviez/";
	private const string MANIFEST_FILE_NAME = "manifest.json";
	private const string BUNDLE_FILE_PREFIX = "bundle_";
	private const string BUNDLE_FILE_EXTENSION = ".unity3d";

	public class BaseInfo
	{
		/// <summary>
		/// A manifest with a higher version replaces the one kept on the device.
		/// </summary>
		public int json_file_version;
		/// <summary>
		/// The number of the last group, packaged groups included.
		/// </summary>
		public int latest_downloadable_group;
		public int latest_special_group;
	}

	public class GroupInfo
	{
		public int group_number;
		public int bundle_version;
		public int size_in_kb;
		public int groups_until_unlock;
		public bool skip_timer;
		/// <summary>
		/// Shown in the download popup.
		/// </summary>
		public string message;
	}

	public class SpecialGroupInfo
	{
		public int group_number;
		public int bundle_version;
		public int size_in_kb;
		public string group_name;
		public string description;
		/// <summary>
		/// URL of the pack's cover picture.
		/// </summary>
		public string texture_path;
	}

	/// <summary>
	/// Where the manifest is fetched from, in the current game's download folder.
	/// </summary>
	public static string ManifestJSONURL
	{
		get { return UnityHelper.game_dependent_value(SONGZ_DOWNLOAD_DIR, MOVIEZ_DOWNLOAD_DIR) + MANIFEST_FILE_NAME; }
	}

	public BaseInfo BaseInfoProperty { get; private set; }
	public List<GroupInfo> GroupInfoList { get; private set; }
	public List<SpecialGroupInfo> SpecialGroupInfoList { get; private set; }

	/// <summary>
	/// The manifest in the JSON text, or null when the text is not a manifest (one of the three
	/// entries missing or of the wrong kind). A value missing inside an entry reads as 0, false or
	/// an empty string.
	/// </summary>
	public static BundleDownloadInfo parse_download_info_json(string json)
	{
		Hashtable root = JSONUtility.decode_json(json) as Hashtable;
		if (root == null)
		{
			return null;
		}
		Hashtable base_info = root["base_info"] as Hashtable;
		ArrayList groups = root["groups"] as ArrayList;
		ArrayList special_groups = root["special_groups"] as ArrayList;
		if (base_info == null || groups == null || special_groups == null)
		{
			return null;
		}

		BundleDownloadInfo download_info = new BundleDownloadInfo();
		download_info.BaseInfoProperty = new BaseInfo();
		download_info.BaseInfoProperty.json_file_version = Convert.ToInt32(base_info["json_file_version"]);
		download_info.BaseInfoProperty.latest_downloadable_group = Convert.ToInt32(base_info["latest_downloadable_group"]);
		download_info.BaseInfoProperty.latest_special_group = Convert.ToInt32(base_info["latest_special_group"]);

		download_info.GroupInfoList = new List<GroupInfo>();
		foreach (Hashtable group in groups)
		{
			GroupInfo group_info = new GroupInfo();
			group_info.group_number = Convert.ToInt32(group["group_number"]);
			group_info.bundle_version = Convert.ToInt32(group["bundle_version"]);
			group_info.size_in_kb = Convert.ToInt32(group["size_in_kb"]);
			group_info.groups_until_unlock = Convert.ToInt32(group["groups_until_unlock"]);
			group_info.skip_timer = Convert.ToBoolean(group["skip_timer"]);
			group_info.message = Convert.ToString(group["message"]);
			download_info.GroupInfoList.Add(group_info);
		}

		download_info.SpecialGroupInfoList = new List<SpecialGroupInfo>();
		foreach (Hashtable group in special_groups)
		{
			SpecialGroupInfo group_info = new SpecialGroupInfo();
			group_info.group_number = Convert.ToInt32(group["group_number"]);
			group_info.bundle_version = Convert.ToInt32(group["bundle_version"]);
			group_info.size_in_kb = Convert.ToInt32(group["size_in_kb"]);
			group_info.group_name = Convert.ToString(group["group_name"]);
			group_info.description = Convert.ToString(group["description"]);
			group_info.texture_path = Convert.ToString(group["texture_path"]);
			download_info.SpecialGroupInfoList.Add(group_info);
		}

		return download_info;
	}

	/// <summary>
	/// The entry for this group number, or null when the manifest has none.
	/// </summary>
	public GroupInfo get_group_info(int group_number)
	{
		return GroupInfoList.Find(group_info => group_info.group_number == group_number);
	}

	public SpecialGroupInfo get_special_group_info(int group_number)
	{
		return SpecialGroupInfoList.Find(group_info => group_info.group_number == group_number);
	}

	/// <summary>
	/// The bundle's address before signing, named like the group's prefab: group 46 is
	/// ".../moviez/bundle_Puzzles46.unity3d".
	/// </summary>
	public string get_unsigned_url(int group_number)
	{
		return bundle_url(PuzzleGroupManager.PUZZLE_PREFABS_PREFIX, group_number);
	}

	/// <summary>
	/// Special pack 1 is ".../moviez/bundle_Premium01.unity3d"; the key server's signed URL keeps
	/// "bundle_Premium", which is how its answer is told apart from a regular group's.
	/// </summary>
	public string get_special_unsigned_url(int group_number)
	{
		return bundle_url(PuzzleGroupManager.PUZZLE_PACK_PREFABS_PREFIX, group_number);
	}

	private static string bundle_url(string prefab_prefix, int group_number)
	{
		return UnityHelper.game_dependent_value(SONGZ_DOWNLOAD_DIR, MOVIEZ_DOWNLOAD_DIR) + BUNDLE_FILE_PREFIX + prefab_prefix + group_number.ToString("D2") + BUNDLE_FILE_EXTENSION;
	}
}
