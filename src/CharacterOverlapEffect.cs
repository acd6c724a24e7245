/*
 * When the selected character's trigger overlaps another character, that other character shrinks
 * to 92.5% and its white sprites turn gray. It is restored when the triggers separate or the
 * selection changes. IsScaledDown is read by CharacterInteractable and CharacterMovement to
 * trigger the walk-away. The list of overlapping character colliders backs
 * OverlappingSelectedCharacter and the selection handler.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterOverlapEffect : MonoBehaviour
{
	Vector2 originalScale;
	
	/// <summary>
	/// For example, a scale of (1,1) becomes (0.925,0.925).
	/// </summary>
	const float OVERLAP_SIZE = 0.925f;
	
	LerpScale scaler;

    public bool IsScaledDown { get; set; }
	
	List<Collider2D> currentOverlapping = new List<Collider2D>();

    void Start ()
    {
    	if(CharacterSelector.instance)
    	{
    		CharacterSelector.instance.SelectedCharacter += OnCharacterSelect;
    	}
    	
    	// if the first child has a lerp scaler, use that (used for NPCs)
    	scaler = transform.GetChild(0).GetComponent<LerpScale>();
    	
    	// otherwise see if some child has one (for characters)
    	if(scaler == null)
    	{
    		scaler = GetComponentInChildren<LerpScale>();	
    	}
    	
    	// A LerpScale must be found on the first child or a descendant; the scale captured here is
    	// what ScaleUp restores.
    	originalScale = scaler.Scale;
    }
    
    
    void OnDestroy ()
    {
    	if(CharacterSelector.instance)
    	{
    		CharacterSelector.instance.SelectedCharacter -= OnCharacterSelect;
    	}
    }
    
    void OnTriggerEnter2D (Collider2D other)
    {
    	if(DoOverlapEffect(other))
    	{
    		ScaleDown();
    	}
    	
    	if(OtherIsCharacter(other))
    	{
    		// Overlaps are recorded for any character, not only the selected one, so a later
    		// selection change can react to them.
    		currentOverlapping.Add(other);
    	}
    }
    
    void OnTriggerExit2D (Collider2D other)
    {
    	if(DoOverlapEffect(other))
    	{
    		ScaleUp();
    	}
    	if(OtherIsCharacter(other) && currentOverlapping.Contains(other))
    	{
    		currentOverlapping.Remove(other);
    	}
    }
    
    public bool OverlappingSelectedCharacter ()
    {
    	if(CharacterSelector.instance)
    	{
    		// Find returns a Collider2D, and Unity's implicit bool conversion turns a null result
    		// into false.
    		return (currentOverlapping.Find(x => x != null && x.GetComponent<Character>() == CharacterSelector.instance.currentCharacter));
    	}
    	
    	return false;
    }
    
    protected virtual bool DoOverlapEffect (Collider2D other)
    {
    	// ignore yourself if you're the main character
    	bool isMainCharacter = CharacterSelector.instance && CharacterSelector.instance.currentCharacter == GetComponent<Character>();
    	
    	// only do this effect if everything is a character, and one of them is the main character
    	return (!isMainCharacter && OtherIsCharacter(other) && CharacterSelector.instance.currentCharacter == other.GetComponent<Character>());
    }
    
    protected bool OtherIsCharacter (Collider2D other)
    {
    	// A collider counts as a character when it carries a CharacterOverlapEffect.
    	return other != null && other.GetComponent<CharacterOverlapEffect>();	
    }
    
    /// <summary>
    /// If this character becomes selected, it restores itself. If a character overlapping it
    /// becomes selected, it shrinks. If the selection lands elsewhere, it restores itself only when
    /// it was shrunk.
    /// </summary>
    void OnCharacterSelect (Character c)
    {
    	var selfAndOverlapping = new List<Character>();
    	selfAndOverlapping.Add(GetComponent<Character>());
    	foreach(Collider2D c2 in currentOverlapping)
    	{
    		if(c2 == null) continue;
    		selfAndOverlapping.Add(c2.GetComponent<Character>());
    	}
    	
    	
    	if(selfAndOverlapping.Contains(c))
    	{
    		if(c == GetComponent<Character>())
    		{
    			ScaleUp();
    		}
    		else
    		{
    			ScaleDown();
    		}
    	}
    	else if(IsScaledDown)
    	{
    		ScaleUp();
    	}
    }
    
    void ScaleDown ()
    {
    	IsScaledDown = true;
    	
    	if(scaler != null)
    	{
    		scaler.Scale = new Vector2(originalScale.x * OVERLAP_SIZE, originalScale.y * OVERLAP_SIZE);
    	}
    	
    	// Only sprites that are exactly white turn gray, and ScaleUp turns only gray ones back, so
    	// sprites with other tints are left alone.
    	SetColorRecursive(transform, Color.gray, Color.white);
    }
    
    void ScaleUp ()
    {
    	IsScaledDown = false;
    	
    	scaler.Scale = originalScale;
    	SetColorRecursive(transform, Color.white, Color.gray);
    }
    
    public void SetColorRecursive (Transform parent, Color color, Color oldColor)
    {
    	// GetComponentsInChildren includes inactive and deeper descendants, and the recursion
    	// visits them again. Repeat visits change nothing because a recoloured sprite no longer
    	// matches oldColor. Names containing bubble or pointer are skipped, compared in lowercase.
    	foreach(Transform t in parent.GetComponentsInChildren<Transform>(true))
    	{
    		if (t != parent && !t.name.ToLower().Contains("bubble") && !t.name.ToLower().Contains("pointer"))
    		{
    			SpriteRenderer render = t.GetComponent<SpriteRenderer>();
    		
	    		if(render != null && render.color == oldColor)
	    		{
	    			render.color = color;
	    		}
	    		
	    		SetColorRecursive(t, color, oldColor);
	    	}
    	}
    }
}
