/*
 * Logs every action raised by the assigned PlayerInput. ReAction deactivates and then reactivates
 * that input. playerInput must be assigned before Awake runs.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using UnityEngine.InputSystem;
using Debug = UnityEngine.Debug;

public class MyTest: MonoBehaviour
{
   [SerializeField] private PlayerInput playerInput;
   private PlayerInputControl playerInputControl;


   void Awake()
   {
     
      playerInput.onActionTriggered +=OnActionTriggered;
      playerInputControl = new PlayerInputControl();
   }
   public void ReAction()
   {
      playerInput.DeactivateInput();
      playerInput.ActivateInput();
   }
 
   private  void OnActionTriggered(InputAction.CallbackContext obj)
   {
      Debug.Log(obj);
   }
   
}
