/*
 * Counts down from 10 to 0, one step per second with a sound on each step, and calls
 * resultDelegateClose when the count would go below zero. It also shows the player's points
 * against DataControl.iContinueCost as text and a gauge. It enables the continue button, or
 * instead shows the shop link, depending on whether the points cover the cost. isCount gates both
 * the countdown and whether UpdateInfo restarts it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class ContinueUI : MonoBehaviour
{
    public delegate void ResultDelegate( );
    public ResultDelegate resultDelegateClose;
    public ResultDelegate resultDelegateContinue;


    // Component
    public Text numberText;
    public Text pointText;
    public Image gauge;
    public Button continueButton;
    public GameObject moveShop;



    
    /// <summary>
    /// Time accumulated toward the next one-second tick.
    /// </summary>
    float playTime = 0.0f;
    /// <summary>
    /// Number currently displayed; the close delegate fires when this would reach -1.
    /// </summary>
    int curNumber = 10;
    bool isCount = true;



    /// <summary>
    /// While counting, this restarts from 10 and plays the count sound. When counting has been
    /// stopped, it only refreshes the point display and the button, for example after points were
    /// bought.
    /// </summary>
    public void UpdateInfo( )
    {
        int point = DataControl.Point;

        if ( isCount == true )
        {
            // default point
            playTime = 0.0f;
            curNumber = 10;

            numberText.text = curNumber.ToString( );

            PlaySoundCounting();
        }

        StringBuilder sb = new StringBuilder( );
        sb.AppendFormat( "{0} / {1}", point, DataControl.iContinueCost );
        pointText.text = sb.ToString( );
        // For example, 30 points against a cost of 50 fills 0.6 of the gauge; Image.fillAmount is
        // clamped to 0 to 1, so 80 against 50 shows full.
        gauge.fillAmount = ( float )point / ( float )DataControl.iContinueCost;
        
        if ( point < DataControl.iContinueCost )
        {
            // open shop
            moveShop.SetActive( true );
            continueButton.interactable = false;
            continueButton.GetComponent<Image>( ).sprite = Factory.CreateSprite( "Game/bt_get_lock" );
        }
        else
        {
            // continue
            moveShop.SetActive( false );
            continueButton.interactable = true;
            continueButton.GetComponent<Image>( ).sprite = Factory.CreateSprite( "Game/bt_continue" );
        }
    }

    // Use this for initialization
    void Start( )
    {
        UpdateInfo( );
    }

    // Update is called once per frame
    void Update( )
    {
        if ( isCount == true )
        {
            playTime += Time.deltaTime;

            // Any time past one second is dropped when playTime resets, so each step lasts at
            // least one full second.
            if ( playTime >= 1.0f )
            {
                playTime = 0.0f;
                curNumber--;

                // Digits 10 down to 0 are each shown for a second, so close fires about 11 seconds
                // after the start. Clearing isCount stops the ticks, so the timeout calls close
                // only once.
                if ( curNumber < 0 )
                {
                    isCount = false;
                    
                    if ( resultDelegateClose != null )
                    {
                        resultDelegateClose( );
                    }
                }
                else
                {
                    PlaySoundCounting();
                    numberText.text = curNumber.ToString();
                }
            }
        }
    }

    void PlaySoundCounting()
    {
        SfxControl.Play( "count" );
    }

    // ButtonEvent
    public void OnClickClose( )
    {
        if ( resultDelegateClose != null )
        {
            resultDelegateClose( );
        }
    }

    public void OnClickContinue( )
    {
        // Points are checked again at click time. On success, counting stops so the timeout cannot
        // close the panel after the continue.
        if ( DataControl.Point >= DataControl.iContinueCost )
        {
            isCount = false;
            if ( resultDelegateContinue != null )
            {
                resultDelegateContinue( );
            }
        }
    }

    public void StopCounting( )
    {
        isCount = false;
    }

    /// <summary>
    /// Does not reset the number or the timer; counting resumes from where it stopped unless
    /// UpdateInfo is called afterwards.
    /// </summary>
    public void StartCounting( )
    {
        isCount = true;
    }
}
