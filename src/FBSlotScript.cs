/*
 * Shows Facebook friend pictures for each friend in DataControl.FriendList whose SCORE equals the
 * given score. Matches fill Frame and Slot in order, and a coroutine for each slot polls
 * FacebookControl.GetPiture until a sprite arrives.
 */
using UnityEngine;
using System.Collections;

public class FBSlotScript : MonoBehaviour {
		public GameObject[]		Frame;
		public GameObject[]		Slot;
		/// <summary>
		/// Next free frame index. It is never reset, so later SetScore calls keep filling after
		/// earlier ones.
		/// </summary>
		private int				m_iSlot_Count = 0;

        public void SetScore( int iScore )
		{
			int i = 0;

			for( i = 0; i < DataControl.FriendList.Count; i++ )
				if( System.Convert.ToInt32( DataControl.FriendList[ i ]["SCORE"].ToString() ) == iScore )
					AddSlot( DataControl.FriendList[ i ][ "FB_ID" ].ToString() );
		}
		private void AddSlot( string FB_Id )
		{
			// Matches beyond the number of frames are ignored.
			if( m_iSlot_Count >= this.Frame.Length )	return;

			this.Frame[ m_iSlot_Count ].SetActive( true);

			StartCoroutine( GetPicture( this.Slot[ m_iSlot_Count ], FB_Id ) );
			m_iSlot_Count++;
		}

		IEnumerator GetPicture( GameObject pSlot, string szFb_Id ) 
		{
				int iCount = 0;
				SpriteRenderer pSpriteRenderer = pSlot.GetComponent<SpriteRenderer>();
				// Tries up to 100 times at 0.1-second intervals, about 10 seconds; if no sprite
				// arrives, the slot keeps its existing sprite.
				while ( iCount < 100 ) 
				{
						Sprite FB_Sprite = FacebookControl.GetPiture(szFb_Id);
						if ( FB_Sprite ) 
						{
								pSpriteRenderer.sprite = FB_Sprite;
								break;
						} 
						else 
						{
								yield return new WaitForSeconds(0.1f);
				}
				iCount++;
		}
	}       
}
