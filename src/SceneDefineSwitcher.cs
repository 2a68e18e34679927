/*
 * Stores a scene name and a define symbol as serialized fields, with no methods of its own.
 */
using UnityEngine;


[ExecuteInEditMode]
public class SceneDefineSwitcher : MonoBehaviour
{
	[SerializeField] private string m_scene_name = "SongzScene";
	[SerializeField] private string m_define_variable = "SONGZ";
} /* SceneDefineSwitcher */
