/*
 * Indicator variant that adds two horizontal line textures.
 */
namespace Zalritor
{
	using UnityEngine;
	
	public class ModernIndicator : Indicator
	{
		public Texture2D HlineTexture;
		public Texture2D HlineStepTexture;
		
		
	}
}
