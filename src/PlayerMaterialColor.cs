using UnityEngine;

/// <summary>
/// Colours a cycle model: the material colour of the listed renderers (or of the model's own
/// renderer when none are listed) follows the player colour.
/// </summary>
public class PlayerMaterialColor : MonoBehaviour
{
	private static readonly JCsLogger log = new JCsLogger(typeof(PlayerMaterialColor));

	public Renderer[] coloredRenderers;

	private Color playerColor = Color.white;
	private bool hasColor = false;

	public Color PlayerColor
	{
		get
		{
			if (!this.hasColor)
			{
				// until a colour is set, the model shows its material's own colour
				Renderer r = this.FirstRenderer();
				if (r != null)
				{
					return r.material.color;
				}
			}
			return this.playerColor;
		}
	}

	public void SetPlayerColor(Color color)
	{
		this.playerColor = color;
		this.hasColor = true;
		if (this.coloredRenderers != null && this.coloredRenderers.Length > 0)
		{
			foreach (Renderer r in this.coloredRenderers)
			{
				if (r != null)
				{
					r.material.color = color;
				}
			}
		}
		else if (this.renderer != null)
		{
			this.renderer.material.color = color;
		}
	}

	private Renderer FirstRenderer()
	{
		if (this.coloredRenderers != null)
		{
			foreach (Renderer r in this.coloredRenderers)
			{
				if (r != null)
				{
					return r;
				}
			}
		}
		return this.renderer;
	}
}
