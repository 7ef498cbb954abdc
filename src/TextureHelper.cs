/*
 * Sets the scale and offset of each face on the attached AutoTextureTiling, so that a block's
 * faces sample the right regions of a texture atlas. Awake compares the real texture with the
 * designed atlas size. DrawBaseTextures lays out a fresh block from a size. AdjustTextures
 * continues a previous block's tiling, shifted by the drop offset. Both methods write every face's
 * scale and offset, then call CreateMeshAndUVs. AdjustTextures reads _material, so Awake must have
 * run before it is called.
 */
using AutoTiling;
using UnityEngine;

[RequireComponent(typeof(AutoTextureTiling))]
public class TextureHelper : MonoBehaviour
{
    public Tower.BuildingSettings Settings;

    /// <summary>
    /// Designed atlas size in pixels. Awake reads its y to get _sizeMultiply, then replaces the
    /// whole value with the real texture size.
    /// </summary>
    public Vector2 AtlasSize = new Vector2(1024f, 2048f);

    /// <summary>
    /// Pixel height of the top-face region in the designed atlas. Divided by the texture height it
    /// becomes the fraction of the texture that region spans, e.g. 1024 / 2048 = 0.5.
    /// </summary>
    public int TopTextureHeight = 1024;

    /// <summary>
    /// Pixel height of one side-face strip in the designed atlas, turned into a texture fraction
    /// the same way, e.g. 90 / 2048 ≈ 0.044.
    /// </summary>
    public int SideTextureHeight = 90;

    private AutoTextureTiling _tiling;

    private Material _material;

    /// <summary>
    /// Real texture height over designed atlas height; stays 1 until Awake runs.
    /// </summary>
    private float _sizeMultiply = 1.0f;

    /// <summary>
    /// Определение размеров атласа, базируясь на определеных в атласе размерах граней
    /// </summary>
    private void Awake()
    {
        _tiling = GetComponent<AutoTextureTiling>();
        _material = GetComponent<Renderer>().material;

        // This must come before the next line. Once AtlasSize holds the real size, this ratio
        // would always be 1. A 1024-high texture against the 2048 design gives 0.5.
        _sizeMultiply = _material.mainTexture.height / AtlasSize.y;

        AtlasSize = new Vector2(_material.mainTexture.width, _material.mainTexture.height);
    }

    private void OnEnable()
    {
    }

    public void AdjustTextures(AutoTextureTiling prevTiling, Vector3 delta, bool inverse = false)
    {
        // Fractions of the texture height taken by the top region and by one side strip, corrected
        // by _sizeMultiply.
        var topSizeMultiply = TopTextureHeight * _sizeMultiply / _material.mainTexture.height;
        var sideSizeMultiply = SideTextureHeight * _sizeMultiply / _material.mainTexture.height;

        /* 
         * Так как мы рассчитываем дельту до движущегося блока - иногда может получиться вообще нулевой размер основания.
         * Поэтому мы вычисляем размер в обратную сторону, таким образом получая размер, который останется.
         */
        if (inverse)
        {
            /* 
             * Актуализируем дельту и переворачиваем знак относительно предыдущего основания.
             */
            if (delta.x > 0)
            {
                // The checks run in sequence, so a positive delta that turns negative here also
                // passes the next check. With scale 650 and delta.x 100 it becomes -1200 and then
                // -550, i.e. delta minus scale. A delta of -100 becomes 550. The z branch works
                // the same way.
                delta.x = -prevTiling.transform.localScale.x * 2 + delta.x;
            }
            if (delta.x < 0)
            {
                delta.x = +prevTiling.transform.localScale.x + delta.x;
            }
            if (delta.z > 0)
            {
                delta.z = -prevTiling.transform.localScale.z * 2 + delta.z;
            }
            if (delta.z < 0)
            {
                delta.z = +prevTiling.transform.localScale.z + delta.z;
            }
        }
        /*
         * Умножая размер текстуры на scale - поворачиваем ее на боку.
         */
        var topTextureScale = new Vector2(prevTiling.transform.localScale.z, prevTiling.transform.localScale.x / topSizeMultiply);
        // Side faces take the previous block's z, and its height divided by the side-strip
        // fraction, in the same way the top takes its x.
        var topSideTextureScale = new Vector2(prevTiling.transform.localScale.z, prevTiling.transform.localScale.y / sideSizeMultiply);

        /*
         * Смещением компенсируем начало отрисовки текстуры (центр относительно дельты движения).
         */

        var leftOffsetX = prevTiling.leftOffset.x - (delta.z / prevTiling.transform.localScale.z) * 0.5f;
        // Each face's start moves from the previous tiling's offset by half the drop offset,
        // measured as a fraction of the previous block's size. The back offset divides delta.x by
        // the z scale.
        var backOffsetX = prevTiling.backOffset.x - (delta.x / prevTiling.transform.localScale.z) * 0.5f;

        // Left and front read the strip starting at the top fraction minus 1.5 strip heights; back
        // and right read the one at minus 0.5 strip heights.
        var offsetY = topSizeMultiply - sideSizeMultiply * 1.5f;
        var offsetY2 = topSizeMultiply - sideSizeMultiply * 0.5f;

        // The top offset also shifts in v by half of delta.x as a fraction of the x scale, times
        // the top fraction.
        var topOffset = new Vector2(prevTiling.topOffset.x - (delta.z / prevTiling.transform.localScale.z) * 0.5f, prevTiling.topOffset.y - (delta.x / prevTiling.transform.localScale.x) * topSizeMultiply * 0.5f);

        // The bottom reuses the top's scale and offset.
        _tiling.topScale = topTextureScale;
        _tiling.topOffset = topOffset;
        _tiling.bottomScale = topTextureScale;
        _tiling.bottomOffset = topOffset;


        _tiling.leftScale = topSideTextureScale;
        _tiling.leftOffset = new Vector2(leftOffsetX, offsetY);

        _tiling.backScale = topSideTextureScale;
        _tiling.backOffset = new Vector2(backOffsetX, offsetY2);

        _tiling.frontScale = topSideTextureScale;
        _tiling.frontOffset = new Vector2(backOffsetX, offsetY);

        _tiling.rightScale = topSideTextureScale;
        _tiling.rightOffset = new Vector2(leftOffsetX, offsetY2);

        // Called only after every face is assigned, so it sees the complete set.
        _tiling.CreateMeshAndUVs();
    }

    /// <summary>
    /// Отрисовка базовой размера основания башни
    /// </summary>
    public void DrawBaseTextures()
    {
        // Needs Settings assigned, since its StartSize is the size used.
        DrawBaseTextures(Settings.StartSize);
    }

    /// <summary>
    /// Функция для отрисовки текстуры.
    /// </summary>
    /// <param name="startSize">Размер фигуры</param>
    public void DrawBaseTextures(Vector3 startSize)
    {
        // Fetches the tiling here too, so this can run before Awake. In that case _sizeMultiply is
        // still 1 and AtlasSize holds its Inspector value.
        if (_tiling == null)
            _tiling = GetComponent<AutoTextureTiling>();

        var topSizeMultiply = TopTextureHeight * _sizeMultiply / AtlasSize.y;
        var sideSizeMultiply = SideTextureHeight * _sizeMultiply / AtlasSize.y;

        var topTextureScale = new Vector2(startSize.z, startSize.x / topSizeMultiply);
        var topSideTextureScale = new Vector2(startSize.z, startSize.y / sideSizeMultiply);

        // Top and bottom start at (topSizeMultiply, 1.5 × topSizeMultiply); with a top fraction of
        // 0.5 that is (0.5, 0.75).
        var topTextureOffset = new Vector2(topSizeMultiply, topSizeMultiply * 1.5f);

        var offsetX = 0.5f;
        var offsetY = topSizeMultiply - sideSizeMultiply * 1.5f;
        var offsetY2 = topSizeMultiply - sideSizeMultiply * 0.5f;

        _tiling.topScale = topTextureScale;
        _tiling.topOffset = topTextureOffset;
        _tiling.bottomScale = topTextureScale;
        _tiling.bottomOffset = topTextureOffset;

        _tiling.leftScale = topSideTextureScale;
        _tiling.leftOffset = new Vector2(offsetX, offsetY);

        _tiling.backScale = topSideTextureScale;
        _tiling.backOffset = new Vector2(offsetX, offsetY2);

        _tiling.frontScale = topSideTextureScale;
        _tiling.frontOffset = new Vector2(offsetX, offsetY);
        // Front and right are mirrored horizontally. AdjustTextures never touches these flags, so
        // they keep whatever was set here.
        _tiling.frontFlipX = true;

        _tiling.rightScale = topSideTextureScale;
        _tiling.rightOffset = new Vector2(offsetX, offsetY2);
        _tiling.rightFlipX = true;

        _tiling.CreateMeshAndUVs();
    }
}
