/*
 * On start, this behaviour calls SimpleCryptoUtil.Test once.
 */
using UnityEngine;
using UnityEngine.UI;

public class SXSWEndDemo : MonoBehaviour
{
    float timer;
    public GameObject thanksText;

    void Start()
    {
        SimpleCryptoUtil.Test();
    }
}
