/*
 * A serializable grid cell position paired with a four-way rotation, both set by the constructor.
 */
using System;
using Zennerix;
using UnityEngine;

[Serializable]
public struct GridTransform
{
	public Vector3Int position;

	public FourDirAxis rotation;

	public GridTransform(Vector3Int position, FourDirAxis rotation)
	{
		this.position = position;
		this.rotation = rotation;
	}
}
