using UnityEngine;

/// <summary>
/// Sits on the root of a wall (or wall joint) and hands out the renderer of the child that draws
/// it, and that renderer's material for the wall colour.
/// </summary>
public class RootGODelegator : MonoBehaviour
{
	private static readonly JCsLogger log = new JCsLogger(typeof(RootGODelegator));

	/// <summary>The drawing child; the root's own renderer when not set</summary>
	public Renderer colorRenderer;

	public new Renderer renderer
	{
		get
		{
			if (this.colorRenderer != null)
			{
				return this.colorRenderer;
			}
			return base.renderer;
		}
	}

	public Material ColorMaterial
	{
		get
		{
			return this.renderer.material;
		}
	}
}
