/*
 * Turns each frame's input on the player object into movement, parry, tier selection and
 * special-ability activation. Awake caches the player components on this object and the managers
 * on the object tagged "GameManager". Init should run next to equip the low tier ability before
 * Update relies on currentAbility. Update branches on e_Controller. PC and Android share the same
 * key handling for picking a slot in abilityPos, which LoadAbility turns into the player's current
 * ability and its parry cost. A selection is loaded only while isControlOn is true; when the
 * current ability is null or active, the highlight moves and needToLoadAbility defers the load.
 */
using UnityEngine;

namespace NorriRo
{
    public class InputManager : MonoBehaviour
    {
	    public enum DeviceType
	    {
		    PC = 0,
		    iOS,
		    Android
	    }

	    /// <summary>
	    /// Chooses the branch Update takes; iOS has no branch, so with that value Update does
	    /// nothing after the Fire1 release check.
	    /// </summary>
	    public DeviceType e_Controller;

	    /// <summary>
	    /// Parry gauge points one special costs; starts at 3 and is replaced from the player's
	    /// parries2*Teir values by Init and LoadAbility.
	    /// </summary>
	    private int parryDeduction = 3;

	    private PlayerBase _playerScript;
		private PlayerMovement _playerMovement;
		private GameManager _gameManager;
		private TutorialManager _tutManager;
		private UIManager _uiManager;
		private AbilityUIManager _abilityUIManager;

		/// <summary>
		/// Selected tier slot, held in 0 to 2 by the Q/E guards and the number keys; LoadAbility
		/// and the ability UI both read it as a TeirType value.
		/// </summary>
		private int abilityPos;
		/// <summary>
		/// Set when a selection happened while the ability was null or active, so the next frame
		/// with control on loads abilityPos even without a new key press.
		/// </summary>
		private bool needToLoadAbility;
		public bool leftHanded;
	    /// <summary>
	    /// All three managers are looked up through the object tagged "GameManager", so that object
	    /// must be in the scene with these components.
	    /// </summary>
	    private void Awake()
		{
			_playerScript = GetComponent<PlayerBase>();
			_playerMovement = GetComponent<PlayerMovement>();
			_gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
			_uiManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<UIManager>();
			_tutManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<TutorialManager>();
			_abilityUIManager = _gameManager.GetComponent<AbilityUIManager>();

		}

		/// <summary>
		/// If lowTeir is null nothing is equipped, and the default cost of 3 stays in place.
		/// </summary>
		public void Init()
		{
			if (_playerScript.lowTeir != null)
			{
				_playerScript.currentAbility = _playerScript.lowTeir;
				_playerScript.currentAbility.SetTeirType(TeirType.LowTeir);
				parryDeduction = _playerScript.parries2LowTeir;
			}
		}

	    void Update ()
	    {
		    // Captured before the selection keys run, so the special below is gated on the ability
		    // held at frame start, while ActivateSkill is called on whatever LoadAbility may have
		    // just equipped.
		    Ability tempAbility = _playerScript.currentAbility;
		    // Releasing Fire1 drops the barrier on every device type, ahead of the platform
		    // branch.
		    if (Input.GetButtonUp("Fire1"))
		    {
				_playerScript.DeactivateParryBarrier();
			}
			
			if (e_Controller == DeviceType.PC)
			{
				_playerMovement.Movement("keyboard", leftHanded);
				_playerMovement.EnableMoveEffects();
				_playerMovement.CheckSkillActivation();
				_playerScript.TrackTimePace();
				
				bool checkAbility = false;
				// Keyboard Command, QWErty
				if (Input.GetKeyDown(KeyCode.Q))
				{
					// At slot 0 the guard keeps abilityPos at 0, so Q only re-selects the same
					// slot.
					checkAbility = true;
					if (abilityPos != 0)
					{
						abilityPos -= 1;
					}
				}

				if (Input.GetKeyDown(KeyCode.E))
				{
					// At slot 2 the guard keeps abilityPos at 2.
					checkAbility = true;
					if (abilityPos != 2)
					{
						abilityPos += 1;
					}
				}
				// Number keys run after Q/E and override them in the same frame; only the first
				// pressed key of 1, 2, 3 in this chain counts.
				if (Input.GetKeyDown(KeyCode.Alpha1))
				{
					checkAbility = true;
					abilityPos = 0;
				}
				else if (Input.GetKeyDown(KeyCode.Alpha2))
				{
					checkAbility = true;
					abilityPos = 1;
				}
				else if (Input.GetKeyDown(KeyCode.Alpha3))
				{
					checkAbility = true;
					abilityPos = 2;
				}
				
				if (_playerMovement.isControlOn)
				{
					// Parry Ability
					if (Input.GetButtonDown("Fire1") && _playerScript.chainParry == false)
					{
						// Both Fire1 paths raise the barrier; when chainParry is set, it is also
						// cleared, so one press uses up a chained parry.
						_playerScript.ActivateParryBarrier();
					}
					else if (Input.GetButtonDown("Fire1") && _playerScript.chainParry == true)
					{
						_playerScript.ActivateParryBarrier();
						_playerScript.chainParry = false;
					}
					
					if (checkAbility || needToLoadAbility)
					{
						// Loads the tier for a fresh or deferred selection, syncs the highlight,
						// and clears the deferral.
						LoadAbility(abilityPos);
						_abilityUIManager.SelectAbility((TeirType)abilityPos);
						needToLoadAbility = false;
					}
				}
				
				// Specials fire only when an ability is equipped and not already running; Fire2 or
				// the movement's useSpecial flag triggers one.
				if (_playerScript.currentAbility != null && _playerScript.currentAbility.thisAbilityIsActive == false)
				{
					if (Input.GetButtonDown("Fire2") || _playerMovement.useSpecial)
					{
						if (tempAbility != null)
						{
							// In tutorial mode, specials wait until the swipe tutorial or the
							// slides are finished, and useSpecial stays set until then.
							if (ImmortalGameManager.GM.TutorialOn)
							{
								if (_tutManager.swipeTutorialFinished || _tutManager.reachedTheEndOfSlides)
								{
									// Example: with parryDeduction 3 and a gauge of 5, the gauge
									// drops to 2 and the skill starts; with a gauge of 2 nothing
									// fires, but useSpecial is still cleared.
									if (_playerScript.parryPowerGuage >= parryDeduction)
									{
										_playerMovement.abilityParticles.SetActive(true);
										_playerScript.parryPowerGuage -= parryDeduction;
										_playerScript.currentAbility.ActivateSkill();
										_playerMovement.abilityParticles.SetActive(true);
									}
									_playerMovement.useSpecial = false;
								}
							}
							else
							{
								if (_playerScript.parryPowerGuage >= parryDeduction)
								{
									_playerScript.parryPowerGuage -= parryDeduction;
									_playerScript.currentAbility.ActivateSkill();
									_playerMovement.abilityParticles.SetActive(true);
								}
								_playerMovement.useSpecial = false;
							}
						}
					}
				}
				
				else if (checkAbility == true)
				{
					// Reached when the ability is null or active: the highlight moves now and the
					// load waits on needToLoadAbility.
					_abilityUIManager.SelectAbility((TeirType)abilityPos);
					needToLoadAbility = true;
				}
			}
			else if (e_Controller == DeviceType.Android)
			{
				// Android runs the same selection and parry code with the mobile movement scheme,
				// but its specials come only from useSpecial, not Fire2.
				_playerMovement.Movement("mobile", leftHanded);
				_playerMovement.EnableMoveEffects();
				_playerMovement.CheckSkillActivation();
				_playerScript.TrackTimePace();
				
				bool checkAbility = false;
				// Keyboard Command, QWErty
				if (Input.GetKeyDown(KeyCode.Q))
				{
					checkAbility = true;
					if (abilityPos != 0)
					{
						abilityPos -= 1;
					}
				}

				if (Input.GetKeyDown(KeyCode.E))
				{
					checkAbility = true;
					if (abilityPos != 2)
					{
						abilityPos += 1;
					}
				}
				if (Input.GetKeyDown(KeyCode.Alpha1))
				{
					checkAbility = true;
					abilityPos = 0;
				}
				else if (Input.GetKeyDown(KeyCode.Alpha2))
				{
					checkAbility = true;
					abilityPos = 1;
				}
				else if (Input.GetKeyDown(KeyCode.Alpha3))
				{
					checkAbility = true;
					abilityPos = 2;
				}
				
				if (_playerMovement.isControlOn)
				{
					// Parry Ability
					if (Input.GetButtonDown("Fire1") && _playerScript.chainParry == false)
					{
						_playerScript.ActivateParryBarrier();
					}
					else if (Input.GetButtonDown("Fire1") && _playerScript.chainParry == true)
					{
						_playerScript.ActivateParryBarrier();
						_playerScript.chainParry = false;
					}
					
					if (checkAbility || needToLoadAbility)
					{
						LoadAbility(abilityPos);
						_abilityUIManager.SelectAbility((TeirType)abilityPos);
						needToLoadAbility = false;
					}
				}
				
				if (_playerScript.currentAbility != null && _playerScript.currentAbility.thisAbilityIsActive == true)
				{
					// While the ability is running, any pending special request is dropped.
					_playerMovement.useSpecial = false;
				}
				if (_playerScript.currentAbility != null && _playerScript.currentAbility.thisAbilityIsActive == false)
				{
					if (ImmortalGameManager.GM.TutorialOn)
					{
						if (_tutManager.swipeTutorialFinished || _tutManager.reachedTheEndOfSlides)
						{
							if (_playerMovement.useSpecial && tempAbility != null)
							{
								if (_playerScript.parryPowerGuage >= parryDeduction)
								{
									_playerMovement.abilityParticles.SetActive(true);
									_playerScript.parryPowerGuage -= parryDeduction;
									_playerScript.currentAbility.ActivateSkill();
									_playerMovement.abilityParticles.SetActive(true);
								}
								else
								{
									// Unlike the PC branch, useSpecial is cleared here only when
									// the gauge is too low; a successful activation leaves it set.
									_playerMovement.useSpecial = false;
								}
							}
						}
					}
					else
					{
						if (_playerMovement.useSpecial && tempAbility != null)
						{
							if (_playerScript.parryPowerGuage >= parryDeduction)
							{
								_playerMovement.abilityParticles.SetActive(true);
								_playerScript.parryPowerGuage -= parryDeduction;
								_playerScript.currentAbility.ActivateSkill();
								_playerMovement.abilityParticles.SetActive(true);
							}
							else
							{
								_playerMovement.useSpecial = false;
							}
						}
					}
				}
				
				else if (checkAbility == true)
				{
					_abilityUIManager.SelectAbility((TeirType)abilityPos);
					needToLoadAbility = true;
				}
			}
			
		}


		/// <summary>
		/// Maps a slot to the player's ability for that tier, tags the ability with the tier, and
		/// sets its parry cost before showing its name; a pos outside the three cases only re-shows
		/// the name of the unchanged ability.
		/// </summary>
		private void LoadAbility(int pos)
		{
			switch (pos)
			{
				case (int)TeirType.LowTeir:
					_playerScript.currentAbility = _playerScript.lowTeir;
					_playerScript.currentAbility.SetTeirType(TeirType.LowTeir);
					parryDeduction = _playerScript.parries2LowTeir;
					break;
				case (int)TeirType.MidTeir:
					_playerScript.currentAbility = _playerScript.midTeir;
					_playerScript.currentAbility.SetTeirType(TeirType.MidTeir);
					parryDeduction = _playerScript.parries2MidTeir;
					break;
				case (int)TeirType.HighTeir:
					_playerScript.currentAbility = _playerScript.highTeir;
					_playerScript.currentAbility.SetTeirType(TeirType.HighTeir);
					parryDeduction = _playerScript.parries2HighTeir;
					break;
			}
			_uiManager.ActivateAbilityName(_playerScript.currentAbility);
		}

    }
}
