using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every ad network adapter. Adapters are components of the AdSystem object (see
/// AdSystemConfig). The defaults stand for a network that is not there: it is not available, has no
/// identity, and ignores every call.
/// </summary>
public abstract class AdWrapperBase : MonoBehaviour
{
	public virtual bool is_available()
	{
		return false;
	}

	/// <summary>
	/// The name the profile uses for this network, e.g. "AdMob".
	/// </summary>
	public virtual string get_identity()
	{
		return string.Empty;
	}

	/// <summary>
	/// id_dictionary holds the network's ids from the profile; callback_handler is the name of the
	/// object its callbacks are sent to.
	/// </summary>
	public virtual void initialize(Dictionary<string, string> id_dictionary, string callback_handler)
	{
	}

	public virtual void shutdown()
	{
	}

	public virtual void enable_test_mode()
	{
	}

	public virtual void create_platform_banner(Hashtable value_table)
	{
	}

	public virtual void create_platform_interstitial(Hashtable value_table)
	{
	}
}
