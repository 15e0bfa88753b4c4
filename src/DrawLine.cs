/*
 * Animates a sample character being written, one stroke at a time. ExampleWrite gets the sample
 * object from DataManager and treats each of its children as a stroke and each stroke's children
 * as control points. It fills in points between each pair of control points and feeds them one by
 * one to a new LineRenderer for each stroke. Every renderer sits on a child object of this
 * transform, so OnClickButton and Clear remove a drawing by destroying those children.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Project.Common;
using UnityEngine;

/// <summary>
/// 見本の線を描画する
/// </summary>
public class DrawLine : MonoBehaviour
{
    /// <summary>
    /// Renderers are only appended, and AddPositionDataToLineRendererList always writes to Last(),
    /// which is the stroke being drawn.
    /// </summary>
    private List<LineRenderer> lineRenderers = new List<LineRenderer>();
    private List<Transform> strokeList = new List<Transform>();

    [SerializeField] private Material lineMaterial;
    [SerializeField] private Color lineColor;

    [SerializeField, Range(0.1f, 1.0f)]
    public float LineWidth;

    /// <summary>
    /// Coroutine, so it needs StartCoroutine: it removes the current drawing, waits 0.5 s, then
    /// animates the given character.
    /// </summary>
    public IEnumerator OnClickButton(char word)
    {
        foreach (Transform line in transform)
        {
            Destroy(line.gameObject);
        }
        yield return new WaitForSeconds(0.5f);
        yield return ExampleWrite(word);
    }

    public void Clear()
    {
        foreach(Transform childTransform in transform )
        {
            Destroy(childTransform.gameObject);
        }
    }

    private IEnumerator ExampleWrite(char word)
    {
        GameObject gameObject = DataManager.Instance.GetWriteWordsSampleAnimation(word);
        // If there is no sample for this character, nothing is drawn, and the previous drawing has
        // already been destroyed by the caller.
        if(gameObject == null)
        {
            yield break;
        }

        strokeList.Clear();
        foreach (Transform childTransform in gameObject.transform)
        {
            strokeList.Add(childTransform);
        }
        foreach (Transform stroke in strokeList)
        {
            // The renderer is created before any points are computed, so a stroke with fewer than
            // two control points still gets an empty renderer.
            AddLineObject();
            List<Transform> childTransformsList = new List<Transform>();
            foreach (Transform strokeChild in stroke.transform)
            {
                childTransformsList.Add(strokeChild);
            }

            List<Vector3> interpolatedPositions = new List<Vector3>();
            for (int i = 0; i < childTransformsList.Count - 1; i++)
            {
                //開始点から終点に向かうベクトル
                var difference = childTransformsList[i + 1].position - childTransformsList[i].position;
                //大きさと
                var distance = difference.magnitude;
                //補間する点の間隔
                var division = 0.5f;
                // Points are spaced 0.5 units apart: a gap of 1.6 gives pointCount 3.2, delta 0.5
                // units long, and j = 0..3 adds offsets 0, 0.5, 1.0 and 1.5, after which the end
                // point at 1.6 is added below.
                var pointCount = distance / division;
                //単位ベクトルを求める
                var delta = difference / pointCount;
                //補間処理
                for (int j = 0; j < pointCount; j++)
                {
                    //始点から単位ベクトルを足しこんでいる
                    interpolatedPositions.Add(childTransformsList[i].position + delta * j);
                }
                interpolatedPositions.Add(childTransformsList[i + 1].position);
            }
            foreach(var position in interpolatedPositions)
            {
                AddPositionDataToLineRendererList(position);
                // One point every 0.03 s makes the line grow visibly, and the 0.5 s wait after
                // each stroke separates the strokes in time.
                yield return new WaitForSeconds(0.03f);
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    private void AddLineObject()
    {
        GameObject lineObj = new GameObject();
        lineObj.name = "Stroke";
        lineObj.AddComponent<LineRenderer>();
        // The new renderer becomes Last(), so the local setup below and later point additions all
        // act on this stroke.
        lineRenderers.Add(lineObj.GetComponent<LineRenderer>());
        lineObj.transform.SetParent(transform);
        _initRenderers();

        void _initRenderers()
        {
            lineRenderers.Last().positionCount = 0;
            lineRenderers.Last().material = lineMaterial;
            lineRenderers.Last().material.color = Color.white;

            lineRenderers.Last().startWidth = LineWidth;
            lineRenderers.Last().endWidth = LineWidth;
            lineRenderers.Last().numCapVertices = 10;    // 先端を丸くする
            lineRenderers.Last().numCornerVertices = 10; // 角を丸くする
            lineRenderers.Last().gameObject.layer = 6;
        }
    }

    private void AddPositionDataToLineRendererList(Vector3 position)
    {
        // The renderer's object is moved to the point, converted into this transform's local space
        // with z fixed at -1, while the line positions themselves are given as the original world
        // point.
        Vector3 pos = transform.InverseTransformPoint(position.x, position.y, -1);
        lineRenderers.Last().transform.localPosition = pos;
        lineRenderers.Last().positionCount++;
        lineRenderers.Last().SetPosition(lineRenderers.Last().positionCount - 1, position);
        // Each new stroke gets a higher sorting order than the strokes before it, so it draws over
        // them.
        lineRenderers.Last().sortingOrder = lineRenderers.Count;
    }
}
