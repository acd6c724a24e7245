/*
 * Plays a MovieTexture on this object's renderer, on start if playOnStart is set. Play adopts the
 * material's current texture when no movie is assigned, and otherwise puts the assigned one on the
 * material. While looping and not paused, an ended movie is restarted together with the
 * AudioSource so sound and picture begin again in step.
 */
using UnityEngine;

public class AutoPlayMovie : MonoBehaviour
{
    [SerializeField]
    private MovieTexture movie;

    [SerializeField]
    private bool looping;

    [SerializeField]
    private bool playOnStart = true;
    
    void Start()
    {
        if (playOnStart)
        {
            Play();
        }
    }

    void Update()
    {
        if (InGameOptions.Paused)
        {
            return;
        }

        if (looping && !movie.isPlaying)
        {
            movie.Stop();
            movie.Play();
            GetComponent<AudioSource>().Stop();
            GetComponent<AudioSource>().Play();
        }
    }

    public void Play()
    {
        Renderer myRenderer = GetComponent<Renderer>();

        if (movie == null)
        {
            movie = (MovieTexture)myRenderer.material.mainTexture;
        }
        else
        {
            myRenderer.material.mainTexture = movie;
        }
        
        movie.Play();
    }
}
