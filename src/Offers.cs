/*
 * Rotates through a set of offer panels, showing one at a time and setting the "count" flag only
 * on the animator at the same index. Update advances the shared index every ten seconds of
 * unscaled time, so the rotation keeps going while the game is paused, and wraps the index back to
 * zero after the last button. ChangeOffer can also be called from outside to jump to an offer and
 * restart the ten-second wait.
 */
using UnityEngine;

public class Offers: MonoBehaviour
{
    [SerializeField]
    private GameObject[] offers;

    [SerializeField]
    private Animator[] offersButton;

    private int actualOfferIndex;
    private float timer;

    private void Start()
    {
        offersButton[actualOfferIndex].SetTrigger("count");
    }

    private void Update()
    {
        timer += Time.unscaledDeltaTime;
        if(timer >= 10)
        {
            actualOfferIndex++;
            if( actualOfferIndex >= offersButton.Length)
            {
                actualOfferIndex = 0;
            }

            ChangeOffer(actualOfferIndex);
        }
    }


    public void ChangeOffer(int index)
    {
        actualOfferIndex = index;
        OfferImageEnable(actualOfferIndex);
        timer = 0;
    }

    public void OfferImageEnable(int index)
    {
        // Indexes both arrays with the button count, so offers needs at least as many entries as
        // offersButton.
        for (int i = 0; i < offersButton.Length; i++)
        {
            if(i == index )
            {
                offersButton[i].SetBool("count", true);
                offers[i].SetActive(true);
            }
            else
            {
                offers[i].SetActive(false);
                offersButton[i].SetBool("count", false);
            }
        }
    }
}
