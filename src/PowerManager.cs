/*
 * Singleton that owns the power components, the coin and platinum record balances, and their
 * animated on-screen counters. use_power checks the price, runs the power, and only then charges
 * it, while completed non-platinum puzzles pay a fixed reward. Each balance change saves through
 * SaveSystem and starts a coroutine that eases the displayed value toward the new total. A
 * per-type lock keeps only one such coroutine running for each balance. load_instance_data must
 * run before saves take effect, and a debug infinite-coins mode bypasses spending.
 */
using UnityEngine;
using System;
using System.Collections;

public class PowerManager : MonoBehaviour {
	/// <summary>
	/// Display value shown in place of the coin count while infinite coins are on.
	/// </summary>
	private const int INFINITY_SIDEWAYS = 8;

	private enum CurrencyType {
		Currency = 0,
		PlatinumRecords
	};

	[SerializeField]
	private PowerBase[] m_power_scripts = null;

	[SerializeField]
	private int m_starting_currency_amount = 30;

	[SerializeField]
	private int m_currency_value_per_puzzle = 5;

	[SerializeField]
	private float m_currency_frame_delta = 0.05f;

	[SerializeField]
	private float m_currency_update_delay = 1.0f;

	private bool m_has_loaded = false;

	private int m_currency_amount = 0;
	private float m_currency_display = 0.0f;
	private int m_currency_target_val = 0;
	private bool m_changing_currency = false;

	private int m_current_platinum_records = 0;
	private float m_platinum_records_display = 0.0f;
	private int m_platinum_records_target_val = 0;
	private bool m_changing_platinum_records = false;

	private bool m_infinite_coins_enabled = false;

	public static event Action<bool> s_infinite_coins_changed;

	private static PowerManager s_instance = null;

	/// <summary>
	/// Only the first instance registers and initializes, so the completion handler is subscribed
	/// once.
	/// </summary>
	void Awake() {
		if (s_instance == null)
		{
			s_instance = this;
			init();
		}
	}

	public static PowerManager Instance
	{
		get
		{
			// If accessed before Awake, it finds the object named PowerManager and initializes it.
			// That object's own Awake then sees the instance already set and skips init.
			if (s_instance == null)
			{
				s_instance = GameObject.Find("PowerManager").GetComponent<PowerManager>();
				s_instance.init();
			}
			return s_instance;
		}
	}

	private void init () {
		for(int i = 0; i < m_power_scripts.Length; ++i) {
			if(m_power_scripts[i]) {
				m_power_scripts[i].init_power();
			}
		}

		PuzzleGroupManager.s_puzzle_completed_event += puzzle_completed_callback;
	}

	public bool use_power(PowerBase.PowerType power_type) {
		return use_power(get_power(power_type));
	}

	public bool use_power(PowerBase power_script) {
		// Affordability is checked before activation, and the charge is taken only if activation
		// returns true, so a power that fails costs nothing.
		if(power_script && can_spend_currency_amount(power_script.currency_cost) && power_script.activate_power()) {
			change_currency_amount(-power_script.currency_cost, false, false);

            // The charge above uses the possibly halved price. All prices are restored only if the
            // used power's half-cost flag is off after activation; PowerRemoveLetter clears its
            // flag when activated, while PowerClear does not.
            if (!power_script.PowerUseAtHalfCost)
            {
                set_power_use_cost_back_to_original();
            }

			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns the first matching non-null power, or null for None or for a type not in the list.
	/// </summary>
	public PowerBase get_power(PowerBase.PowerType power_type) {
		if(power_type != PowerBase.PowerType.None) {
			for(int i = 0; i < m_power_scripts.Length; ++i) {
				if(m_power_scripts[i] && m_power_scripts[i].power_type == power_type) {
					return m_power_scripts[i];
				}
			}
		}
		return null;
	}
    /// <summary>
    /// Halves every power's price for the current mode with integer division, so 25 becomes 12.
    /// Calling it again before a restore halves the already halved price.
    /// </summary>
    public void set_next_power_use_cost_in_half()
    {
        for (int i = 0; i < m_power_scripts.Length; ++i)
        {
            PowerBase power_script = m_power_scripts[i];
            if (power_script != null)
            {                
                power_script.PowerUseAtHalfCost = true;
                power_script.currency_cost = power_script.currency_cost / 2;
            }
       }
    }
    private void set_power_use_cost_back_to_original()
    {
        for (int i = 0; i < m_power_scripts.Length; ++i)
        {
            PowerBase power_script = m_power_scripts[i];
            if (power_script != null)
            {
                power_script.currency_cost = power_script.OriginalCurrencyCost;               
            }
        }
    }
	private void puzzle_completed_callback(PuzzleGroup puzzle_group) {
		// Platinum-mode completions give no coins. The reward is displayed after
		// m_currency_update_delay.
		if(! puzzle_group.IsPlatinumMode)
			change_currency_amount(m_currency_value_per_puzzle, true, false);
	}

	public bool can_spend_currency_amount(PowerBase.PowerType power_type) {
		PowerBase power_script = get_power(power_type);
		if(power_script) {
			return can_spend_currency_amount(power_script.currency_cost);
		}
		return false;
	}

	/// <summary>
	/// Example: with 20 coins a cost of 20 is allowed and 21 is not. Infinite coins allow any cost.
	/// </summary>
	public bool can_spend_currency_amount(int delta) {
		return InfiniteCoinsEnabled || ! (delta > m_currency_amount);
	}

	/// <summary>
	/// Does nothing while infinite coins are on, so nothing is ever added to int.MaxValue. An
	/// immediate update also clears the lock, which makes any running display coroutine stop and
	/// snap to the new total.
	/// </summary>
	public void change_currency_amount(int delta, bool use_delay = false, bool update_display_immediately = false) {
		if(InfiniteCoinsEnabled)
			return;

		m_currency_amount += delta;
		save_instance_data();

		if(update_display_immediately) {
			m_currency_display = m_currency_amount;
			m_currency_target_val = m_currency_amount;
			m_changing_currency = false;
		} else {
			StartCoroutine(change_currency_display_amount(CurrencyType.Currency, m_currency_amount, use_delay));
		}


	}

	/// <summary>
	/// Unlike coins, platinum records still change while infinite coins are on.
	/// </summary>
	public void change_platinum_record_amount(int delta, bool use_delay, bool update_display_immediately) {
		m_current_platinum_records += delta;
		save_instance_data();

		if(update_display_immediately) {
			m_platinum_records_display = m_current_platinum_records;
			m_platinum_records_target_val = m_current_platinum_records;
			m_changing_platinum_records = false;
		} else {
			StartCoroutine(change_currency_display_amount(CurrencyType.PlatinumRecords, m_current_platinum_records, use_delay));
		}
	}

	private IEnumerator change_currency_display_amount(CurrencyType currency_type, int target_amount, bool use_delay) {
		// The target is stored before the lock check, so an already running coroutine picks up the
		// newer total instead of a second coroutine starting.
		set_target_amount(currency_type, target_amount);

		if(get_changing_coroutine_lock(currency_type)) {
			yield break;
		}

		set_changing_coroutine_lock(currency_type, true);


		if(use_delay)
			yield return new WaitForSeconds(m_currency_update_delay);

		while(true)	 {
			float delta = get_target_amount(currency_type) - get_display_amount(currency_type);
			// Stops when the lock has been cleared elsewhere, or when rounding the display toward
			// the target reaches it. Mathf.Sign returns 1 for zero, so an equal display and target
			// also stop on the ceiling test.
			if(! get_changing_coroutine_lock(currency_type)
				|| (Mathf.Sign(delta) < 0 && Mathf.FloorToInt(get_display_amount(currency_type)) == get_target_amount(currency_type))
				|| (Mathf.Sign(delta) > 0 && Mathf.CeilToInt(get_display_amount(currency_type)) == get_target_amount(currency_type))) {

				break;
			}

			// Each fixed step moves m_currency_frame_delta of the remaining gap. Example: display
			// 30, target 35 and a delta of 0.05 give 30.25, then about 30.49, and so on, until the
			// display passes 34 and its ceiling equals 35.
			set_display_amount(currency_type, get_display_amount(currency_type) + Mathf.Sign(delta)
				* Mathf.Min(m_currency_frame_delta * Mathf.Abs(delta), Mathf.Abs(delta)));

			yield return new WaitForFixedUpdate();
		}

		// Snapping here also covers the exit taken when the lock is cleared.
		set_display_amount(currency_type, get_target_amount(currency_type));
		set_changing_coroutine_lock(currency_type, false);
	}

	/// <summary>
	/// These six accessors map a CurrencyType to its fields, so one coroutine serves both balances.
	/// </summary>
	private void set_target_amount(CurrencyType currency_type, int target_amount) {
		switch(currency_type) {
		case CurrencyType.Currency:
			m_currency_target_val = target_amount;
			break;
		case CurrencyType.PlatinumRecords:
			m_platinum_records_target_val = target_amount;
			break;
		}
	}

	private int get_target_amount(CurrencyType currency_type) {
		switch(currency_type) {
		case CurrencyType.Currency:
			return m_currency_target_val;
		case CurrencyType.PlatinumRecords:
			return m_platinum_records_target_val;
		}
		return 0;
	}

	private void set_changing_coroutine_lock(CurrencyType currency_type, bool coroutine_lock) {
		switch(currency_type) {
		case CurrencyType.Currency:
			m_changing_currency = coroutine_lock;
			break;
		case CurrencyType.PlatinumRecords:
			m_changing_platinum_records = coroutine_lock;
			break;
		}
	}

	private bool get_changing_coroutine_lock(CurrencyType currency_type) {
		switch(currency_type) {
		case CurrencyType.Currency:
			return m_changing_currency;
		case CurrencyType.PlatinumRecords:
			return m_changing_platinum_records;
		}
		return false;
	}

	private void set_display_amount(CurrencyType currency_type, float display_amount) {
		switch(currency_type) {
		case CurrencyType.Currency:
			m_currency_display = display_amount;
			break;
		case CurrencyType.PlatinumRecords:
			m_platinum_records_display = display_amount;
			break;
		}
	}

	private float get_display_amount(CurrencyType currency_type) {
		switch(currency_type) {
		case CurrencyType.Currency:
			return m_currency_display;
		case CurrencyType.PlatinumRecords:
			return m_platinum_records_display;
		}
		return 0.0f;
	}


	/// <summary>
	/// Rounded, so a counter mid-animation shows whole numbers.
	/// </summary>
	public int get_display_currency() {
		return Mathf.RoundToInt(m_currency_display);
	}

	public int get_display_platinum_records() {
		return Mathf.RoundToInt(m_platinum_records_display);
	}

	public int CurrentCurrency {
		get {
			return m_currency_amount;
		}
	}

	public int CurrentPlatinumRecords {
		get
		{
			return m_current_platinum_records;
		}
	}

	public bool InfiniteCoinsEnabled {
		get {
			return m_infinite_coins_enabled;
		}
		// Turning it on sets the balance to int.MaxValue and the display to INFINITY_SIDEWAYS.
		// Turning it off in a debug build resets the balance to 200 and saves the flag. Listeners
		// are notified on every set.
		set {
			m_infinite_coins_enabled = value;

			if(m_infinite_coins_enabled) {
				m_currency_amount = int.MaxValue;
				m_currency_display = INFINITY_SIDEWAYS;
			}
			else if(Debug.isDebugBuild) {
				m_currency_amount = 200;
				m_currency_display = m_currency_amount;
				SaveSystem.set_bool("PM::infinite_coins", m_infinite_coins_enabled);
			}

			if(s_infinite_coins_changed != null)
				s_infinite_coins_changed(m_infinite_coins_enabled);
		}
	}

	public void save_instance_data() {
		// Nothing is saved before load_instance_data finishes, so startup defaults can't overwrite
		// stored balances.
		if(m_has_loaded) {
			SaveSystem.set_int("PM::currency_amount", m_currency_amount);
			SaveSystem.set_int("PM::platinum_records", m_current_platinum_records);
		}
	}

	public void load_instance_data() {
		// A case study entry can override the starting coins. A parameter that fails to parse sets
		// them to 0, because TryParse writes its out argument.
		Case start_coin_amount = CaseStudyManager.get_current_case_study_case("StartCoinAmount");
		if(start_coin_amount != null) {
			int.TryParse(start_coin_amount.m_parameter_name, out m_starting_currency_amount);
        }

		m_currency_amount = SaveSystem.get_int("PM::currency_amount", m_starting_currency_amount);

		if(Debug.isDebugBuild) {
			// The infinite-coins flag is restored only in debug builds.
			m_infinite_coins_enabled = SaveSystem.get_bool("PM::infinite_coins", false);
		}

		m_currency_display = ! m_infinite_coins_enabled ? m_currency_amount : INFINITY_SIDEWAYS;
		if(m_infinite_coins_enabled && s_infinite_coins_changed != null)
			s_infinite_coins_changed(m_infinite_coins_enabled);

		// When nothing is saved, the default is the current in-memory count, which is 0 on first
		// run.
		m_current_platinum_records = SaveSystem.get_int("PM::platinum_records", m_current_platinum_records);
		m_platinum_records_display = m_current_platinum_records;

		m_has_loaded = true;
	}
}
