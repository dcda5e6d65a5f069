/*
 * Behaves exactly as CharacterCardV2, adding Unity serialization callbacks that do nothing.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class CharacterCardV2NoOdin : CharacterCardV2, ISerializationCallbackReceiver
{
	void ISerializationCallbackReceiver.OnBeforeSerialize()
	{
	}

	void ISerializationCallbackReceiver.OnAfterDeserialize()
	{
	}
}
