/*
 * Supplies the network and reward hooks of the base class: it requests promotion JSON from the
 * fixed movie directory, fetches textures through DownloadManager4Pics, and pays rewards through
 * PowerManager. The load override also converts an old saved promo index into completed-name
 * entries.
 */
using System;
using UnityEngine;

public class InternalCrossPromoUI4Pics : InternalCrossPromoUI
{
	public const string DOWNLOAD_URL_DIR_SONGZ = "http://cdn.crosspromo.example/songz/";
	public const string DOWNLOAD_URL_DIR_MOVIEZ = "http://cdn.crosspromo.example/moviez/";

	public override void get_promotion_info_from_server()
	{
		string url = string.Empty;

		url += DOWNLOAD_URL_DIR_MOVIEZ;
		
		url += DOWNLOAD_URL_FILENAME;

		Debug.Log("InternalCrossPromoUI4Pics.get_promotion_info_from_server: Requesting info from " + url);
		// The download manager calls populate_promotion_info_from_json with the response text.
		DownloadManager4Pics.Instance.ask_for_cross_promo_json(url, populate_promotion_info_from_json);
	}
	
	public override void update_promo_active()
	{
		base.update_promo_active();
	}
	
	public override bool is_app_installed()
	{
		bool is_installed = base.is_app_installed();

		Debug.Log("InternalCrossPromoUI4Pics.is_app_installed: The app is " + (is_installed ? "installed" : "not installed"));
		return is_installed;
	}

	public override void give_reward()
	{
		// RewardAmount is the current entry's reward, or 0 when no entry is selected.
		PowerManager.Instance.change_currency_amount(RewardAmount);
	}

	public override void get_texture_from_server(string url)
	{
		DownloadManager4Pics.Instance.ask_server_for_texture(url, texture_received);
	}
	
	public override void activate_button(bool active)
	{
		base.activate_button(active);
	}
	
	public override void load_instance_data()
	{
		m_current_promo_status = PlayerPrefs.GetInt(PROMO_STATUS, 0);
		// The ACTIVE_PROMO index is only read here; neither save method writes it.
		int active_promo = PlayerPrefs.GetInt(ACTIVE_PROMO, 0);
		m_completed_promotions = PlayerPrefs.GetString(COMPLETED_PROMOS, string.Empty);
		m_time_to_start_next_promo = TimeUtility.get_date_from_key(NEXT_PROMO_TIME, DateTime.MinValue);
		
		string old_string_to_check = string.Empty;
		old_string_to_check = "4 Pics 1 Song-";
		// A stored index of 1 or more adds the first legacy name with its '-' separator, and 2 or
		// more appends the second name with no separator.
		if(active_promo >= 1 && m_completed_promotions.Contains(old_string_to_check) == false)
		{
			m_completed_promotions += old_string_to_check;
		}

		if(active_promo >= 2 && m_completed_promotions.Contains("Coin Dozer") == false)
		{
			m_completed_promotions += "Coin Dozer";
		}
		
		if(DateTime.Now > m_time_to_start_next_promo && m_current_promo_status == (int)InternalCrossPromoUIStatus.COMPLETED)
		{
			m_current_promo_status = 0;
		}
	}
	
	public override void save_instance_data()
	{
		PlayerPrefs.SetInt(PROMO_STATUS, m_current_promo_status);
		PlayerPrefs.SetString(COMPLETED_PROMOS, m_completed_promotions);
		TimeUtility.save_date_with_key(NEXT_PROMO_TIME, m_time_to_start_next_promo);
	}
}
