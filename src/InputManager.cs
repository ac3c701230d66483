/*
 * Single persistent holder of the input action asset: the first instance survives scene loads,
 * later duplicates destroy themselves, and GetInputAction hands out the serialized asset.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InputManager : MonoBehaviour
{
	public static InputManager Instance { get; private set; }
	[SerializeField] private InputActionAsset _inputActions;

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public InputActionAsset GetInputAction()
	{
		return _inputActions;
	}
}
