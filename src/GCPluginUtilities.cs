using UnityEngine;

//=============================================================================
// GCPluginUtilities
//! @ingroup Utilities
//! @addtogroup Utilities
//! @{

//! 유틸리티 플러그인.
public class GCPluginUtilities
{	
	public enum BANNER_POSITION
	{
		BOTTOM,	//!< 하단.
		TOP,	//!< 상단.
	};

	//! 플랫폼 메시지를 수신할 오브젝트를 지정합니다.
	/*! 
	@param	target	- 메시지를 수신할 게임오브젝트 이름.
	*/
	public static void set_default_event_target( string target )
	{
		// Always forwards to the Android wrapper, with no platform check.
		GCPluginUtilitiesAndroid.set_default_event_target( target );
	}
}
