/*
 * Draws a row of page dots in which one active dot marks the current page and the other pages get
 * inactive dots, all made from prefabs under this transform and centered horizontally. Setting
 * pageCount rebuilds the dots. Setting curPage only records the page, and the dots move on the
 * next OnLayout.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;

public class PageIndicator : Control
{
    List<GameObject> hiddenPageIndicators;
    GameObject visiblePageIndicator;

    public float space;

    public int pageCount
    {
        get { return m_pageCount; }
        set
        {
            if (m_pageCount != value)
            {
                m_pageCount = value;

                // Old inactive dots are destroyed and a new list is started, then pageCount - 1
                // inactive dots are made. The single active dot is created once and reused across
                // rebuilds.
                if (hiddenPageIndicators != null)
                {
                    foreach (var go in hiddenPageIndicators)
                        Object.DestroyImmediate(go);
                }

                hiddenPageIndicators = new List<GameObject>();

                if (m_pageCount > 0 && visiblePageIndicator == null)
                {
                    visiblePageIndicator = Instantiate(Resources.Load("Prefabs/Interface/Tutorial/PageDotActive")) as GameObject;
                    visiblePageIndicator.transform.parent = transform;
                }

                if (m_pageCount > 1)
                {
                    for (int i = 0; i < m_pageCount - 1; i++)
                    {
                        GameObject page = Instantiate(Resources.Load("Prefabs/Interface/Tutorial/PageDotInactive")) as GameObject;
                        page.transform.parent = transform;
                        hiddenPageIndicators.Add(page);
                    }
                }

                UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
            }
        }
    }

    int m_pageCount;

    public int curPage
    {
        get { return m_curPage; }
        set
        {
            m_curPage = value;
        }
    }

    public PageIndicator():base()
    {
    }

    int m_curPage;

    public override void OnLayout()
    {
        // Slot i sits at (i - (pageCount - 1) / 2) * space * PixelScale, so 3 pages with space 10
        // and scale 1 give -10, 0 and 10. Inactive dots fill the slots around curPage: slots
        // before it use list index i and slots after it use i - 1, so with 3 pages and curPage 1
        // they take slots 0 and 2.
        for (int i = 0; i < m_pageCount; i++)
        {
            if (i == m_curPage)
            {
                if(visiblePageIndicator != null)
                    visiblePageIndicator.transform.localPosition = new Vector3((i - (m_pageCount - 1) / 2f) * space * PixelScale, 0, 0);
            }
            else if (i > m_curPage)
            {
                if(hiddenPageIndicators.Count > i - 1)
                    hiddenPageIndicators[i - 1].transform.localPosition = new Vector3((i - (m_pageCount - 1) / 2f) * space * PixelScale, 0, 0);
            }
            else
            {
                if (hiddenPageIndicators.Count > i)
                    hiddenPageIndicators[i].transform.localPosition = new Vector3((i - (m_pageCount - 1) / 2f) * space * PixelScale, 0, 0);
            }
        }
    }   
}
