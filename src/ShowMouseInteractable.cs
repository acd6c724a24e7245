using UnityEngine;

/// <summary>
/// An interactable with no members of its own; everything comes from InteractableObject.
/// </summary>
public class ShowMouseInteractable : InteractableObject {}
