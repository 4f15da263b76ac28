/*
 * Runs a point-shop panel: on start it asks Tapjoy for earned points and lays out the panel from
 * DataControl.EventData, then fills the four price labels. Purchases, Tapjoy offers and the gift,
 * special and timed bonus claims are asynchronous: each click shows buyOverlay, a callback removes
 * it, credits DataControl.Point and refreshes the layout. A store purchase is credited only after
 * NetworkControl.Send_Buy_Dog succeeds, using the amount saved in addBuyPoint at click time.
 * Update polls DataControl.EventTime each frame and redraws the countdown only when the second
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System;
using LitJson;
using System.Text;

public class BuyPoint : MonoBehaviour
{
    /// <summary>
    /// Set from outside this class; OnClickClose removes it before invoking resultDelegate, and the
    /// reference is not cleared afterwards.
    /// </summary>
    [HideInInspector]
    public GameObject overlay;
    public delegate void ResultDelegate();
    /// <summary>
    /// Invoked only from OnClickClose, after the overlay has been removed.
    /// </summary>
    public ResultDelegate resultDelegate;
    /// <summary>
    /// Invoked after every credit made through AddPoint and at the end of every store purchase,
    /// whether it succeeded or not, so the owner can redraw its point display.
    /// </summary>
    public ResultDelegate resultDelegateUpdatePointInfo;

    public RectTransform bgRtr;
    public Transform giftEventSlot;
    public Transform specialEventSlot;
    public Transform fixSlotsTr;
    public Transform titleTr;

    public Text giftEventText;
    public Text specialEventText;

    public Image timeEventButtonImage;
    public Text timeEventText;

    /// <summary>
    /// The three arrays are parallel and indexed by slot 0 to 3: SetSlot loops over
    /// buyButtonText.Length and reads buySlotIds with the same index, and IapBuyPoint reads
    /// buyPoints and buySlotIds together.
    /// </summary>
    public Text[] buyButtonText;
    public string[] buySlotIds;
    public int[] buyPoints;
    
    /// <summary>
    /// At most one overlay exists at a time: MakeBuyOverlay creates it only when this is null, and
    /// RemoveBuyOverlay destroys it and resets the field.
    /// </summary>
    private GameObject buyOverlay;

    private int giftEventPoint = 0;
    private int specialEventPoint = 0;
    /// <summary>
    /// Last value of EventTime drawn. Starting at 9999 forces the first Update to redraw, unless
    /// EventTime is exactly 9999, and it also selects the zero-to-running sprite rule in
    /// UpdateTimeEventText.
    /// </summary>
    private int printTime = 9999;

    /// <summary>
    /// Points for the purchase in flight, set in IapBuyPoint and credited in CallbackBuydog; a
    /// second purchase started before the first returns would overwrite it.
    /// </summary>
    private int addBuyPoint = 0;


    void Start( )
    {
        TapjoyGetPoint( );

        SetSlot( );
    }

    void Update( )
    {
        // Compares against printTime so the label is rebuilt only when the second changes, not on
        // every frame.
        int iSecond = DataControl.EventTime;
        if( printTime != iSecond )
        {
            UpdateTimeEventText( );
        }
    }





    
    // Tapjoy
    void TapjoyGetPoint( )
    {
        MakeBuyOverlay( );
        TapjoyControl.GetPoint( CallbackTapjoyGetPoint );
    }
    /// <summary>
    /// A point count of zero or less only removes the overlay; a positive count is credited locally
    /// and then reported to the server with the user's UID.
    /// </summary>
    void CallbackTapjoyGetPoint( int point )
    {
        RemoveBuyOverlay( );

        if( point > 0 )
        {
            AddPoint( point );
            NetworkControl.Send_Set_Tapjoy( DataControl.GetUID( ).ToString( ), point, null, null ); 
        }
    }


    
    
    // Slot
    void SetSlot( )
    {
        // Without event data the bonus button shows its lock sprite and both event slots are
        // hidden.
        if( DataControl.EventData == null )
        {
            SetNullEventDataSlot( );
        }
        else
        {
            JsonData data = DataControl.EventData;
            if( data.Keys.Contains( "GIFT_EVENT" ) )
            {
                // The value is read through ToString, so it may arrive as a JSON string or a
                // number; a non-numeric value would throw from Convert.ToInt32.
                giftEventPoint = Convert.ToInt32( data[ "GIFT_EVENT" ].ToString( ) );
                giftEventText.text = giftEventPoint.ToString( );
            }
            if( data.Keys.Contains( "SPECIAL_EVENT" ) )
            {
                specialEventPoint = Convert.ToInt32( data[ "SPECIAL_EVENT" ].ToString( ) );
                specialEventText.text = specialEventPoint.ToString( );
            }

            UpdateTimeEventText( );

            // The layout is chosen from the two amounts. For example, gift 50 and special 0 gives
            // SetGiftEventSlot. A negative amount matches none of the first three tests, so
            // special -1 with gift 5 falls through to SetEventSlotNone.
            if( specialEventPoint > 0 && giftEventPoint > 0 )
            {
                SetEventSlotTwo( );
            }
            else if( specialEventPoint > 0 && giftEventPoint == 0 )
            {
                SetSpecialEventSlot( );
            }
            else if( specialEventPoint == 0 && giftEventPoint > 0 )
            {
                SetGiftEventSlot( );
            }
            else
            {
                SetEventSlotNone( );
            }
        }

        for( int i = 0; i < buyButtonText.Length; i++ )
        {
            string localPrice = IapControl.GetLocalizePrice( buySlotIds[ i ] );
            // With no localized store price, indexes 0 to 3 get fixed dollar labels; a higher
            // index keeps whatever text it already had.
            if( localPrice == null )
            {
                switch( i )
                {
                    case 0: buyButtonText[ i ].text = "$1.99"; break;
                    case 1: buyButtonText[ i ].text = "$4.99"; break;
                    case 2: buyButtonText[ i ].text = "$9.99"; break;
                    case 3: buyButtonText[ i ].text = "$29.99"; break;
                }
            }
            else
            {
                buyButtonText[ i ].text = localPrice;
            }
        }
    }
    void SetNullEventDataSlot( )
    {
        timeEventButtonImage.sprite = Factory.CreateSprite( "Game/buypoint_bonus_lock" );
        timeEventText.text = string.Empty;
        
        SetEventSlotNone( );
    }
    void SetEventSlotNone( )
    {
        // Layouts grow the background by 70 units for each visible event slot and shift it down to
        // stay centred: 430 at y 85, then 500 at y 50, then 560 at y 20. The fixed slots drop by
        // 62 each time: 124, 62, 0.
        bgRtr.sizeDelta = new Vector2( 480.0f, 430.0f );
        bgRtr.localPosition = new Vector3( 0.0f, 85.0f, 0.0f );

        specialEventSlot.gameObject.SetActive( false );
        giftEventSlot.gameObject.SetActive( false );

        fixSlotsTr.localPosition = new Vector3( 0.0f, 124.0f, 0.0f );
        titleTr.localPosition = new Vector3( 0.0f, 300.0f, 0.0f );
    }
    void SetSpecialEventSlot( )
    {
        specialEventSlot.gameObject.SetActive( true );
        giftEventSlot.gameObject.SetActive( false );

        SetEventSlotOne( specialEventSlot );
    }
    void SetGiftEventSlot( )
    {
        specialEventSlot.gameObject.SetActive( false );
        giftEventSlot.gameObject.SetActive( true );

        SetEventSlotOne( giftEventSlot );
    }
    /// <summary>
    /// Shared by both single-slot layouts; the caller has already chosen which slot is active, and
    /// this only places it at y 220 above the fixed slots.
    /// </summary>
    void SetEventSlotOne( Transform slotTr )
    {
        bgRtr.sizeDelta = new Vector2( 480.0f, 500.0f );
        bgRtr.localPosition = new Vector3( 0.0f, 50.0f, 0.0f );
        slotTr.localPosition = new Vector3( 0.0f, 220.0f, 0.0f );
        fixSlotsTr.localPosition = new Vector3( 0.0f, 62.0f, 0.0f );
        titleTr.localPosition = new Vector3( 0.0f, 300.0f, 0.0f );
    }
    void SetEventSlotTwo( )
    {
        giftEventSlot.gameObject.SetActive( true );
        specialEventSlot.gameObject.SetActive( true );

        bgRtr.sizeDelta = new Vector2( 480.0f, 560.0f );
        bgRtr.localPosition = new Vector3( 0.0f, 20.0f, 0.0f );
        // The gift slot sits on top at 220 and the special slot one 62-unit row below it at 158.
        giftEventSlot.localPosition = new Vector3( 0.0f, 220.0f, 0.0f );
        specialEventSlot.localPosition = new Vector3( 0.0f, 158.0f, 0.0f );
        fixSlotsTr.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );

        titleTr.localPosition = new Vector3( 0.0f, 300.0f, 0.0f );
    }
    void UpdateTimeEventText( )
    {
        // Nothing is drawn without event data; SetNullEventDataSlot has already cleared the label.
        if( DataControl.EventData == null )
        {
            return;
        }

        int second = DataControl.EventTime;
        if ( second == 0 )
        {
            // Zero means the timed bonus is claimable. The ready sprite is loaded only on the
            // change from a nonzero value, so the label is not reset on every frame.
            if( printTime != 0 )
            {
                timeEventButtonImage.sprite = Factory.CreateSprite( "Game/bt_buypoint_0" );
                timeEventText.text = string.Empty;
            }
        }
        else
        {
            // Going from ready back to counting restores the running sprite. Because printTime
            // starts at 9999, the sprite is not swapped on the first draw.
            if( printTime == 0 )
            {
                timeEventButtonImage.sprite = Factory.CreateSprite( "Game/bt_buypoint_1" );
            }

            // For example, 3725 seconds gives 1 hour, (3725 - 3600) / 60 = 2 minutes and 3725 % 60
            // = 5 seconds, printed as "1:02:05". Hours are not padded and are not wrapped at 24.
            int iHour = second / ( 60 * 60 );
            int iMinute = ( second - iHour * ( 60 * 60 ) ) / 60;
            int iSecond = second % 60;

            StringBuilder sb = new StringBuilder( );
            sb.AppendFormat( "{0}:{1:D2}:{2:D2}", iHour, iMinute, iSecond );
            timeEventText.text = sb.ToString( );
        }

        printTime = second;
    }
   




    // ButtonEvent
    public void OnClickTapjoy( )
    {
        // The overlay covers the panel while the Tapjoy offer view is open.
        MakeBuyOverlay( );
        TapjoyControl.Show( CallbackTapjoy );
    }

    void CallbackTapjoy( )
    {
        RemoveBuyOverlay( );
        // The second point fetch runs without an overlay; RemoveBuyOverlay in its callback does
        // nothing when none exists.
        TapjoyControl.GetPoint( CallbackTapjoyGetPoint );
    }



    public void OnClickBuySlot1( )
    {
        MakeBuyOverlay( );
        IapBuyPoint( 0 );
    }
    public void OnClickBuySlot2( )
    {
        MakeBuyOverlay( );
        IapBuyPoint( 1 );
    }
    public void OnClickBuySlot3( )
    {
        MakeBuyOverlay( );
        IapBuyPoint( 2 );
    }
    public void OnClickBuySlot4( )
    {
        MakeBuyOverlay( );
        IapBuyPoint( 3 );
    }

    void IapBuyPoint( int index )
    {
        // The amount is saved before the store call because CallbackBuydog receives only server
        // data and must know what to credit.
        addBuyPoint = buyPoints[ index ];

        IapControl.BuyPoint( buySlotIds[ index ], CallbackBuyPoint );
    }
    /// <summary>
    /// On success the receipt is parsed as JSON. Its "Payload" field is itself a JSON string
    /// holding "json" and "signature", which are sent with the store name, product id and
    /// transaction id for server verification. A failed or cancelled purchase ends without
    /// crediting anything.
    /// </summary>
    public void CallbackBuyPoint( bool result, PurchaseEventArgs args )
    {
        if( result == true )
        {
            JsonData fullData = JsonMapper.ToObject( args.purchasedProduct.receipt );
            JsonData payloadData = JsonMapper.ToObject( fullData[ "Payload" ].ToString( ) );

            NetworkControl.Send_Buy_Dog(
                fullData[ "Store" ].ToString( ),
                args.purchasedProduct.definition.id,
                args.purchasedProduct.transactionID,
                payloadData[ "json" ].ToString( ),
                payloadData[ "signature" ].ToString( ),
                CallbackBuydog,
                CallbackBuydogError );
        }
        else
        {
            EndBuy( );
        }
    }
    public void CallbackBuydog( JsonData item )
    {
        // The amount is added directly rather than through AddPoint, so there is no
        // positive-amount check; EndBuy then calls UpdatePointInfo.
        DataControl.Point += addBuyPoint;
        MakeNoticePoint( addBuyPoint );

        // These purchase reports run only after the server accepted the receipt.
        IapControl.SendTapjoyPurchaseResult();
        PluginsControl.SendAdwordsPurchase();

        EndBuy( );
    }
    public void CallbackBuydogError( )
    {
        EndBuy( );
    }





    /// <summary>
    /// Unlike RemoveBuyOverlay, this leaves the field set after the object is removed.
    /// </summary>
    void RemoveOverlay( )
    {
        if( overlay != null )
        {
            PrefabControl.RemoveObject( overlay );
        }
    }
    void MakeBuyOverlay( )
    {
        if( buyOverlay == null )
        {
            // The overlay is parented to this panel's parent, so it belongs to the parent rather
            // than to this panel.
            buyOverlay = PrefabControl.MakeOverlay( this.transform.parent );
        }
    }
    void RemoveBuyOverlay( )
    {
        if( buyOverlay != null )
        {
            PrefabControl.RemoveObject( buyOverlay );
            buyOverlay = null;
        }
    }




    /// <summary>
    /// The single exit for every store purchase result: server success, server error and store
    /// failure all remove the overlay and refresh points.
    /// </summary>
    void EndBuy( )
    {
        RemoveBuyOverlay( );
        UpdatePointInfo( );
    }
    public void OnClickClose( )
    {
        RemoveOverlay( );

        if ( resultDelegate != null )
        {
            resultDelegate( );
        }
    }
    void UpdatePointInfo( )
    {
        if ( resultDelegateUpdatePointInfo != null )
        {
            resultDelegateUpdatePointInfo( );
        }
    }



    // EVENT
    public void OnClickGift( )
    {
        // A UID of 0 skips the request, and no overlay is shown.
        if ( DataControl.GetUID( ) == 0L )
        {
            return;
        }

        MakeBuyOverlay();
        NetworkControl.Send_Set_GiftEvent(
            DataControl.GetUID().ToString(),
            CallbackSetGiftEvent,
            CallbackSetGiftEventError );
    }




    void CallbackSetGiftEvent( JsonData item )
    {
        // The slot is zeroed and the layout rebuilt before the reward is applied, so the gift slot
        // hides even when the server reports the bonus as expired.
        EndGiftEvent( );

        if ( !item.Keys.Contains( "EVENT_POINT" ) )
        {
            MakeNoticeText( "EVENT BONUS HAS EXPIRED" );
        }
        else
        {
            AddPoint( Convert.ToInt32( item[ "EVENT_POINT" ].ToString( ) ) );
        }
    }
    void CallbackSetGiftEventError( )
    {
        EndGiftEvent( );
    }
    /// <summary>
    /// This also runs on a request error, so the gift slot is hidden whether or not the claim
    /// succeeded. The gift slot is shown only when EventData was non-null during SetSlot.
    /// </summary>
    void EndGiftEvent( )
    {
        RemoveBuyOverlay( );

        if( DataControl.EventData.Keys.Contains( "GIFT_EVENT" ) == true )
        {
            // The amount is stored as the string "0" because SetSlot parses it through ToString;
            // zero makes SetSlot hide the slot.
            DataControl.EventData[ "GIFT_EVENT" ] = "0";
        }

        SetSlot( );
    }

    public void OnClickSpecial( )
    {
        if ( DataControl.GetUID( ) == 0L )
        {
            return;
        }

        MakeBuyOverlay();
        NetworkControl.Send_Set_SpecialEvent(
            DataControl.GetUID( ).ToString( ),
            CallbackSetSpecialEvent,
            CallbackSetSpecialEventError );
    }


    void CallbackSetSpecialEvent( JsonData item )
    {
        // Same order as the gift claim: zero and hide the special slot first, then credit or show
        // the expiry notice.
        EndSpecialEvent( );

        if ( !item.Keys.Contains( "EVENT_POINT" ) )
        {
            MakeNoticeText( "EVENT BONUS HAS EXPIRED" );
        }
        else
        {
            AddPoint( Convert.ToInt32( item[ "EVENT_POINT" ].ToString( ) ) );
        }
    }
    void CallbackSetSpecialEventError( )
    {
        EndSpecialEvent( );
    }
    void EndSpecialEvent( )
    {
        RemoveBuyOverlay( );

        if ( DataControl.EventData.Keys.Contains( "SPECIAL_EVENT" ) == true )
        {
            DataControl.EventData[ "SPECIAL_EVENT" ] = "0";
        }

        SetSlot( );
    }




    public void OnClickTime( )
    {
        // The timed bonus can only be claimed when there is event data and the countdown has
        // reached zero.
        if( DataControl.EventData == null || DataControl.EventTime > 0 )
        {
            return;
        }
        else if ( DataControl.GetUID( ) == 0L )
        {
            return;
        }

        MakeBuyOverlay();
        NetworkControl.Send_Set_TimeEvent(
            DataControl.GetUID().ToString(),
            CallbackSetTimeEvent,
            CallbackSetTimeEventError );
    }



    void CallbackSetTimeEvent( JsonData item )
    {
        // EndTimeEvent redraws with the old EventTime of 0 before EVENT_SECOND is stored. For
        // example, after it is set to 3600, the next Update sees 3600 differ from the printed 0
        // and draws the running sprite with "1:00:00".
        EndTimeEvent( );

        // update data
        if ( item.Keys.Contains( "EVENT_POINT" ) )
        {
            AddPoint( Convert.ToInt32( item[ "EVENT_POINT" ].ToString( ) ) );
        }

        if ( item.Keys.Contains( "EVENT_SECOND" ) )
        {
            DataControl.EventTime = Convert.ToInt32( item[ "EVENT_SECOND" ].ToString( ) );
        }
    }
    void CallbackSetTimeEventError( )
    {
        EndTimeEvent( );
    }
    void EndTimeEvent( )
    {
        // The timed bonus has no per-slot flag to clear; only the overlay is removed and the
        // layout rebuilt.
        RemoveBuyOverlay( );
        SetSlot( );
    }








    


    void AddPoint( int addPoint )
    {
        // Zero or negative amounts are ignored completely: no point change, no callback and no
        // notice.
        if( addPoint > 0 )
        {
            DataControl.Point += addPoint;
            UpdatePointInfo( );

            MakeNoticePoint( addPoint );
        }
    }

    void MakeNoticeText( string text )
    {
        GameObject go = PrefabControl.MakeNoticeText( this.transform.parent );
        Text t = go.GetComponentInChildren<Text>( );
        t.text = text;
    }
    void MakeNoticePoint( int point )
    {
        GameObject go = PrefabControl.MakeNoticePoint( this.transform.parent );
        Text t = go.GetComponentInChildren<Text>( );
        // For example, an amount of 25 shows "+ 25".
        t.text = "+ " + point.ToString( );
    }
}
