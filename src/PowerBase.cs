/*
 * Abstract base for purchasable powers. Each power keeps separate normal and platinum prices, and
 * every cost read or write goes to the one matching PuzzleGroupManager.IsInPlatinumPuzzle.
 * init_power snapshots both prices so that a temporary half-cost discount can be undone;
 * subclasses set m_power_type there before calling the base. activate_power performs the effect
 * and reports success, and activate_power_use_event notifies listeners of s_power_used.
 */
using UnityEngine;
using System;

public abstract class PowerBase : MonoBehaviour {
    public static event Action<PowerBase> s_power_used;

	public enum PowerType {
		None = -1,
		RemoveLetter = 0,
		SolveLetter,
		UnlockPuzzleGroup,
        ClearLetterBank,
        RevealCluePower
	};

	[SerializeField]
	protected int m_currency_cost = 0;

    [SerializeField]
    protected int m_platinum_cost = 0;
    protected bool m_is_power_use_half_cost = false;
    protected int m_original_currency_cost = 0;
    protected int m_original_platinum_cost = 0;

	[SerializeField]
	protected string m_cannot_use_string = "Cannot Use";

	[SerializeField]
	protected string m_power_description = "Use Power";

	protected PowerType m_power_type = PowerType.None;

    /// <summary>
    /// Example: while in a platinum puzzle, setting 10 changes only the platinum price.
    /// </summary>
    public int currency_cost {
        get {
            return PuzzleGroupManager.IsInPlatinumPuzzle ? m_platinum_cost : m_currency_cost;
        }
        set
        {
            if (PuzzleGroupManager.IsInPlatinumPuzzle)
                m_platinum_cost = value;
            else
                m_currency_cost = value;
        }
    }

	public PowerType power_type {
		get {
			return m_power_type;
		}
	}

	public string cannot_use_string {
		get {
			return m_cannot_use_string;
		}
	}

	public string power_description_string {
		get {
			return m_power_description;
		}
	}

    /// <summary>
    /// Valid only after init_power has run; before that both originals are 0.
    /// </summary>
    public int OriginalCurrencyCost
    {
        get
        {
            return PuzzleGroupManager.IsInPlatinumPuzzle ? m_original_platinum_cost : m_original_currency_cost;
        }
    }

    public bool PowerUseAtHalfCost
    {
        get { return m_is_power_use_half_cost; }
        set { m_is_power_use_half_cost = value; }
    }

	public virtual void init_power () {
        m_original_currency_cost = m_currency_cost;
        m_original_platinum_cost = m_platinum_cost;
	}

	public virtual bool can_use_power() {
		return true;
	}

	public abstract bool activate_power ();

    protected void activate_power_use_event()
    {
        if (s_power_used != null)
            s_power_used.Invoke(this);
    }
}
