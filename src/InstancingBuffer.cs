/*
 * Base for objects owning one ComputeBuffer that Dispose releases and clears.
 */
using UnityEngine;

abstract class InstancingBuffer : System.IDisposable
{
	public ComputeBuffer buffer { get; protected set; }
	public abstract void Update(int count);

	public void Dispose()
	{
		buffer?.Release();
		buffer = null;
	}

}
