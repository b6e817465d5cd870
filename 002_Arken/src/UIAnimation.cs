/*
 * Cycles the RawImage through myAnimSprites at a fixed 30 frames per second.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIAnimation : MonoBehaviour
{
	private void Update()
	{
		this.timeSinceUpdate += Time.deltaTime;
		if (this.timeSinceUpdate > 1f / this.frameRate)
		{
			// The modulo wraps the frame index, so four textures play 0, 1, 2, 3, 0.
			this.myRenderer.texture = this.myAnimSprites[this.currentFrame++ % this.myAnimSprites.Count];
			this.timeSinceUpdate = 0f;
		}
	}

	private float frameRate = 30F;

	public List<Texture2D> myAnimSprites;

	public RawImage myRenderer;

	private float timeSinceUpdate;

	private int currentFrame;
}
