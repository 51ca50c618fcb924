// Stand-in for the 2DxFX "Smoke" sprite shader effect (_2dxFX_Smoke): plain; nothing is rendered here, so
// the component only holds the effect's setting the game animates.
using UnityEngine;

public class _2dxFX_Smoke : MonoBehaviour
{
	public float _Value2;
}
