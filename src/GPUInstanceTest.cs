/*
 * Draws instanceCount copies of a mesh with one indirect call each frame, using positions computed
 * once in Start. Instances form 100 by 100 grids stacked along y every 10000: index 12345 gives
 * (23, 1, 45, 1), and size then scales all four components. The buffer is published globally as
 * _CharacterPos for the shader.
 */
using UnityEngine;

public class GPUInstanceTest : MonoBehaviour
{
	public int instanceCount = 0;
	public Material mat;
	public Mesh mash;

	ComputeBuffer positionBuffer;

	void OnDestroy()
	{
		positionBuffer?.Release();
		positionBuffer = null;
		argsBuffer?.Release();
		argsBuffer = null;
	}

	uint[] args = new uint[5];
	ComputeBuffer argsBuffer;
	public float size;

	void Start()
	{
		argsBuffer = new ComputeBuffer(1, args.Length * 4, ComputeBufferType.IndirectArguments);
		if (positionBuffer != null)
		{
			positionBuffer.Release();
		}

		positionBuffer = new ComputeBuffer(instanceCount, sizeof(float) * 4);
		Vector4[] positions = new Vector4[instanceCount];
		for (int i = 0; i < instanceCount; i++)
		{
			positions[i] = new Vector4(((i % 10000) / 100), i / 10000, (i % 10000) % 100, 1) * size;
		}

		positionBuffer.SetData(positions);
		Shader.SetGlobalBuffer("_CharacterPos", positionBuffer);


		if (mash != null)
		{
			// Argument buffer used by DrawMeshInstancedIndirect.

			args[0] = mash.GetIndexCount(0);
			args[1] = (uint)instanceCount;
			args[2] = mash.GetIndexStart(0);
			args[3] = mash.GetBaseVertex(0);
		}


		argsBuffer.SetData(args);
	}

	void Update()
	{
		Graphics.DrawMeshInstancedIndirect(mash, 0, mat, new Bounds(new Vector3(0, 0, 0), new Vector3(100, 100, 100)),
			argsBuffer);
	}
}
