/*
 * Holds an index together with a GameObject as a plain data pair. It has an empty constructor and
 * no behaviour of its own.
 */
using UnityEngine;

public class DDDScrollViewItem
{
    //아이템 인덱스
    public int m_Index;

    //아이템 게임 오브젝트
    public GameObject m_GameObject;

    //==============================================================================
    /*
     * 생성자 - DDDScrollViewItem
     */
    //==============================================================================	
    public DDDScrollViewItem()
    {
    }
}
