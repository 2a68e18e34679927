// Stand-in for NGUI's widgets UIWidget, UILabel, UISprite and UITexture (not NGUI): each keeps the
// state the game sets (text, sprite, fill, texture, colour, depth, width); nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	[SerializeField] private Color m_color = Color.white;
	[SerializeField] private int m_depth;
	[SerializeField] private int m_width = 100;
	[SerializeField] private Material m_material;
	[SerializeField] private Texture m_main_texture;

	public Color color { get { return m_color; } set { m_color = value; } }
	public float alpha { get { return m_color.a; } set { m_color.a = value; } }
	public int depth { get { return m_depth; } set { m_depth = value; } }
	public int width { get { return m_width; } set { m_width = value; } }

	/// <summary>
	/// A widget without a material in its view gets one of its own on first use, so the game can
	/// always set a texture on it.
	/// </summary>
	public Material material
	{
		get
		{
			if (m_material == null)
			{
				m_material = new Material();
				m_material.name = name;
			}
			return m_material;
		}
		set { m_material = value; }
	}

	/// <summary>
	/// The texture set on the widget, or else the one set on its material as "_MainTex".
	/// </summary>
	public Texture mainTexture
	{
		get
		{
			Texture texture;
			if (m_main_texture == null && m_material != null && m_material.m_textures.TryGetValue("_MainTex", out texture))
			{
				return texture;
			}
			return m_main_texture;
		}
		set { m_main_texture = value; }
	}
}

public class UILabel : UIWidget
{
	[SerializeField] private string m_text = "";

	public string text { get { return m_text; } set { m_text = value; } }
}

public class UISprite : UIWidget
{
	[SerializeField] private string m_sprite_name = "";
	[SerializeField] private float m_fill_amount = 1.0f;

	public string spriteName { get { return m_sprite_name; } set { m_sprite_name = value; } }
	public float fillAmount { get { return m_fill_amount; } set { m_fill_amount = value; } }
}

public class UITexture : UIWidget
{
}
