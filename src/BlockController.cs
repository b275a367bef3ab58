/*
 * Runs one block of a sliding-block grid puzzle. Update turns touch or mouse presses into tapped
 * and released calls, and FixedUpdate calls dragging while isDrag is set, moving the block's
 * parent along one axis inside bounds taken from Stage.edge. On release the block snaps to the
 * grid and an undo entry plus a move count are recorded when its cell changed. Trigger contacts
 * decide whether a pushing block destroys an enemy or item block, which spawns coins and plays a
 * blast or fade before the block is removed. Grid positions and sizes are derived from the
 * parent's local position and BlockManager's Origin and BlockSize, and Start caches the widget,
 * edges and animations that the later methods read.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// The component sits on a child of the block object; moves, undo positions and destruction all act
/// on transform.parent, so sibling sprites travel and disappear with it.
/// </summary>
public class BlockController : MonoBehaviour
{

    /// <summary>
    /// Compared against the int field enemyType in breakEnemyBlock: Monster blasts the enemy away,
    /// NoMonster fades it out, and any other value only spawns the coins.
    /// </summary>
    public enum EnemyType
    {
        Monster = 1, NoMonster = 2
    }

    /// <summary>
    /// Sentinels for weakItem, read in OnTriggerEnter: WEAK_ALL lets any equipped item whose data
    /// is a weapon break the enemy, WEAK_NOWEAPON lets a push break it whatever is equipped, and
    /// any other value must equal GameManager.EquipID.
    /// </summary>
    const int WEAK_ALL = 0;
    const int WEAK_UNABLE = -1;
    const int WEAK_NOWEAPON = -2;

    /// <summary>
    /// Key into Stage.InitBlockList and the block id stored in undo entries.
    /// </summary>
    public int id;
    /// <summary>
    /// offset is the gap in screen space between the parent and the finger at press time; dragging
    /// adds it back so the block keeps its grip point instead of jumping under the finger.
    /// </summary>
    Vector3 screenPoint, offset;
    public UISprite BlockSprite, CharacterSprite, PrincessSprite, ShadowSprite, CrackSprite;
    public GameObject CoinPrefab;
    UIWidget widget;
    /// <summary>
    /// Filled with the block's grid cell at press; released compares it with the current cell to
    /// decide whether a move happened.
    /// </summary>
    PlayManager.Undo undoTemp = new PlayManager.Undo();

    /// <summary>
    /// Number of cells along the block's long axis; Start uses it only to size plain blocks, with
    /// isVertical choosing whether it applies to height or width.
    /// </summary>
    public int LengthRatio;
    public bool isVertical;

    PlayManager play_Manager;

    /// <summary>
    /// For enemies, whether a pushing block may break this one; setBrokenbyBlock sets it and Start
    /// resets it to false.
    /// </summary>
    public bool canBrokenByBlock = true;
    /// <summary>
    /// While true, a tap neither drags nor moves the block, and OnClick breaks it instead.
    /// </summary>
    public bool canBrokenByTap { private set; get; }
    /// <summary>
    /// isHold is true from a successful tap until release and is passed into the undo entries
    /// recorded when this block breaks another.
    /// </summary>
    public bool isGoal, isDrag, isHold, isMyUnitBlock, isEnemy, isTreasure;

    public int weakItem;
    public int enemyType;

    /// <summary>
    /// On desktop only position is written from the mouse, so tapped and dragging read the same
    /// field on every platform.
    /// </summary>
    Touch touch = new Touch();

    /// <summary>
    /// Seconds the snap lerp takes; Start sets it to 0.1.
    /// </summary>
    float snapTime;
    /// <summary>
    /// Local-position limits for the parent while dragging and snapping; Start spans the whole
    /// board, and tapped and released narrow them with Stage.edge.
    /// </summary>
    float edge_L, edge_R, edge_U, edge_D;
    int fingerId;
    GameObject coinIns;

    /// <summary>
    /// Base names written back to the sprites by Update whenever their animation is disabled.
    /// </summary>
    string characterSpriteName = string.Empty, princessSpriteName = string.Empty;
    UISpriteAnimation characterAnimation, princessAnimation;
    /// <summary>
    /// Frame rates saved in Start so returnFromBackGround can restore them after a pause set them
    /// to 0.
    /// </summary>
    int fps, fps_princess;

    /// <summary>
    /// Depth added per grid row so lower rows draw over higher ones; the blast adds Column times
    /// this to lift the enemy above every row.
    /// </summary>
    int depthMultiplier = 2;

    /// <summary>
    /// Blast tuning. BlastMoveTo is a fraction of half the screen from its centre: 0.5 aims an
    /// upward blast at 0.75 of the screen height, a downward one at 0.25.
    /// </summary>
    public float BlastSpeed, BlastLargeTo, BlastRotateTo, BlastMoveTo, BlastDuration;
    public float StopToDrop, DropTime;

    void Start()
    {
        // Cached first because gridSize, used a few lines below, reads widget.localSize.
        widget = GetComponent<UIWidget>();
        if (GameObject.Find("PlayManager") != null)
        {
            play_Manager = GameObject.Find("PlayManager").GetComponent<PlayManager>();
        }

        isGoal = false;
        isDrag = false;
        // Character blocks center their shadow under the sprite and 30 units down; with gridSize.x
        // 2 and BlockSize.x 100 the shadow sits at x 100.
        if (isEnemy || isTreasure || isMyUnitBlock)
        {
            ShadowSprite.pivot = UIWidget.Pivot.Center;
            ShadowSprite.gameObject.transform.localPosition = new Vector3(BlockManager.Instance.BlockSize.x * gridSize.x / 2, -30, -1);
        }

        transform.localScale = Vector3.one;

        // Plain blocks are sized from LengthRatio: a vertical block with LengthRatio 3 and 100x100
        // cells becomes 100 wide and 300 tall.
        if (!isEnemy && !isTreasure && !isMyUnitBlock)
        {
            widget.width = Mathf.RoundToInt((isVertical ? 1 : LengthRatio) * BlockManager.Instance.BlockSize.x);
            widget.height = Mathf.RoundToInt((isVertical ? LengthRatio : 1) * BlockManager.Instance.BlockSize.y);
        }

        // The box is 10 units larger than the sprite, and the centre (width/2, -height/2) places
        // it over a sprite that extends right and down from its origin.
        BoxCollider bc = GetComponent<BoxCollider>();
        bc.size = new Vector3(BlockSprite.width + 10, BlockSprite.height + 10, 10);
        bc.center = new Vector3(BlockSprite.width / 2f, -BlockSprite.height / 2f, 0);

        if (isMyUnitBlock)
        {
            // Stage numbers up to 4 show the king, later stages the hero.
            if (GameManager.Instance.CurrentStageNum <= 4)
            {
                characterSpriteName = "Myunit_block_king";
            }
            else
            {
                characterSpriteName = "Myunit_block_hero";
            }
            characterAnimation = CharacterSprite.GetComponent<UISpriteAnimation>();
            // Shows the first frame and sets the animation prefix so frames named prefix_NN cycle;
            // the animation stays disabled until the block is tapped.
            CharacterSprite.spriteName = characterSpriteName + "_01";
            characterAnimation.namePrefix = characterSpriteName + "_";
            fps = characterAnimation.framesPerSecond;
            characterAnimation.enabled = false;

            if (PrincessSprite != null)
            {
                princessSpriteName = "Myunit_block_princess";
                princessAnimation = PrincessSprite.GetComponent<UISpriteAnimation>();
                // The princess prefix is taken from her current sprite name with "_01" replaced by
                // "_".
                princessAnimation.namePrefix = PrincessSprite.spriteName.Replace("_01", "_");
                fps_princess = princessAnimation.framesPerSecond;
                princessAnimation.enabled = false;
            }

            // Resets the scale of every child of the parent, this object and its siblings alike,
            // to 1.
            foreach (Transform child in transform.parent.transform)
            {
                child.localScale = new Vector3(1, 1, 1);
            }

        }
        if (isEnemy)
        {
            // Sprite, weakness and enemy type all come from BlockManager for the current stage.
            CharacterSprite.spriteName = BlockManager.Instance.enemySpriteName(GameManager.Instance.CurrentStageNum);

            UISpriteData atlasData = CharacterSprite.GetAtlasSprite();
            // Scale is the sprite's larger atlas dimension divided by 2.3 and by 60; a 138-pixel
            // sprite gives 138 / 2.3 / 60 = 1.
            CharacterSprite.transform.localScale = new Vector2(Mathf.Max(atlasData.width, atlasData.height), Mathf.Max(atlasData.width, atlasData.height)) / 2.3f / 60f;

            weakItem = BlockManager.Instance.enemyWeakItem(GameManager.Instance.CurrentStageNum);
            enemyType = BlockManager.Instance.enemyType(GameManager.Instance.CurrentStageNum);
        }

        if (CharacterSprite != null)
        {
            CharacterSprite.pivot = UIWidget.Pivot.Center;
        }

        if (CrackSprite != null)
        {
            CrackSprite.gameObject.SetActive(false);
        }

        // Columns 0 to Raw-1 across and rows 0 to Column-1 downward; y subtracts because grid rows
        // grow downward while local y shrinks.
        edge_L = BlockManager.Instance.Origin.x + BlockManager.Instance.BlockSize.x * 0;
        edge_R = BlockManager.Instance.Origin.x + BlockManager.Instance.BlockSize.x * (BlockManager.Instance.Raw - 1);
        edge_U = BlockManager.Instance.Origin.y - BlockManager.Instance.BlockSize.y * 0;
        edge_D = BlockManager.Instance.Origin.y - BlockManager.Instance.BlockSize.y * (BlockManager.Instance.Column - 1);

        if (ShadowSprite != null)
        {
            // Row-based depth: a block in row 3 adds 6, so it draws over blocks in rows 0 to 2.
            ShadowSprite.depth += gridPosition.y * depthMultiplier;
        }
        if (CharacterSprite != null)
        {
            CharacterSprite.depth += gridPosition.y * depthMultiplier;
        }
        if (PrincessSprite != null)
        {
            PrincessSprite.depth += gridPosition.y * depthMultiplier;
        }
        if (CrackSprite != null)
        {
            CrackSprite.depth += gridPosition.y * depthMultiplier;
        }

        // Both break flags start false; they only turn true through setBroken and
        // setBrokenbyBlock.
        snapTime = 0.1f;
        canBrokenByBlock = false;
        canBrokenByTap = false;

        // Turns the collider off for one frame and then back on.
        StartCoroutine(colliderInit());
    }

    void Update()
    {
        // Only the first touch is considered. Began starts a drag if none is running and stores
        // its fingerId, so only that same finger ending or being cancelled releases the block.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            if (Input.touchCount > 0)
            {
                touch = Input.GetTouch(0);
                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        if (!isDrag)
                        {
                            fingerId = touch.fingerId;
                            tapped();
                        }
                        break;
                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        if (isDrag && fingerId == touch.fingerId)
                        {
                            released();
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        else
        {
            // On desktop the mouse button stands in for the touch phases.
            touch.position = Input.mousePosition;
            if (Input.GetMouseButtonDown(0))
            {
                if (!isDrag)
                {
                    tapped();
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                if (isDrag)
                {
                    released();
                }
            }
        }

        //Myunitの顔をリセット
        if (isMyUnitBlock)
        {
            // When the unit is idle its sprites fall back to their base names.
            if (CharacterSprite != null && characterAnimation != null && !characterAnimation.enabled)
            {
                CharacterSprite.spriteName = characterSpriteName;
            }
            if (PrincessSprite != null && princessAnimation != null && !princessAnimation.enabled)
            {
                PrincessSprite.spriteName = princessSpriteName;
            }
        }
    }

    /// <summary>
    /// Touch drags move only on frames whose phase is Moved with the stored finger; mouse drags
    /// move every step while the button is held.
    /// </summary>
    void FixedUpdate()
    {
        if (isDrag)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                if (Input.touchCount > 0)
                {
                    touch = Input.GetTouch(0);
                    if (fingerId == touch.fingerId && touch.phase == TouchPhase.Moved)
                    {
                        dragging();
                    }
                }
            }
            else
            {
                if (Input.GetMouseButton(0))
                {
                    touch.position = Input.mousePosition;
                    dragging();
                }
            }
        }
    }

    /// <summary>
    /// Every block runs this on each press, but the raycast must hit this block's own collider, so
    /// only the touched block starts a drag. Enemies and treasure never drag.
    /// </summary>
    void tapped()
    {
        if (isEnemy || isTreasure) return;

        if (!isEnemy && !isTreasure)
        {
            Ray ray = Camera.main.ScreenPointToRay(touch.position);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit) && hit.collider.gameObject == gameObject)
            {
                // A breakable block is broken by OnClick instead, so it neither drags nor lights
                // up.
                if (canBrokenByTap)
                {
                    return;
                }

                isDrag = true;

                GetComponent<BlockLight>().Tapped();

                if (!canBrokenByTap)
                {
                    // Stores the grip offset and the starting cell that released compares against.
                    screenPoint = Camera.main.WorldToScreenPoint(transform.parent.position);
                    offset = screenPoint - (Vector3)(touch.position);
                    undoTemp = new PlayManager.Undo(id, gridPosition.x, gridPosition.y);
                }

                // Bounds are Stage.edge cell counts scaled to local units: with Origin.x 0,
                // BlockSize.x 100 and a left edge of 2, the block cannot go left of x 200.
                edge_L = BlockManager.Instance.Origin.x + BlockManager.Instance.BlockSize.x * Stage.Instance().edge(this, "Left");
                edge_R = BlockManager.Instance.Origin.x + BlockManager.Instance.BlockSize.x * Stage.Instance().edge(this, "Right");
                edge_U = BlockManager.Instance.Origin.y - BlockManager.Instance.BlockSize.y * Stage.Instance().edge(this, "Up");
                edge_D = BlockManager.Instance.Origin.y - BlockManager.Instance.BlockSize.y * Stage.Instance().edge(this, "Down");

                // Asks Stage to evaluate enemies next to this block before it moves.
                judgeBreakable();

                isHold = true;

                if (CharacterSprite != null && characterAnimation != null)
                {
                    characterAnimation.enabled = true;
                }
                if (PrincessSprite != null && princessAnimation != null)
                {
                    princessAnimation.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Moves the parent along its single axis to the converted screen point, then clamps its local
    /// position to the edges, so a horizontal block keeps its y and stays inside edge_L..edge_R.
    /// </summary>
    void dragging()
    {
        if (isDrag && !isEnemy && !isGoal)
        {
            Vector3 curScreenPoint = (Vector3)touch.position + offset;

            if (isVertical)
            {
                transform.parent.transform.position = new Vector3(transform.parent.transform.position.x, Camera.main.ScreenToWorldPoint(curScreenPoint).y, transform.parent.transform.position.z);
            }
            else
            {
                transform.parent.transform.position = new Vector3(Camera.main.ScreenToWorldPoint(curScreenPoint).x, transform.parent.transform.position.y, transform.parent.transform.position.z);
            }

            if (transform.parent.localPosition.x < edge_L)
            {
                transform.parent.localPosition = new Vector2(edge_L, transform.parent.localPosition.y);
            }
            else if (transform.parent.localPosition.x > edge_R)
            {
                transform.parent.localPosition = new Vector2(edge_R, transform.parent.localPosition.y);
            }

            if (transform.parent.localPosition.y > edge_U)
            {
                transform.parent.localPosition = new Vector2(transform.parent.localPosition.x, edge_U);
            }
            else if (transform.parent.localPosition.y < edge_D)
            {
                transform.parent.localPosition = new Vector2(transform.parent.localPosition.x, edge_D);
            }
        }
    }

    void released()
    {
        // Ignored unless a real drag began; breakable-by-tap blocks never set isHold.
        if (isHold && !canBrokenByTap)
        {
            // Outside the goal the snap coroutine clears isDrag when it ends; a block already at
            // the goal stops dragging at once.
            if (!isGoal)
            {
                //スナップティング
                StartCoroutine(SnappingMotion());
            }
            else
            {
                isDrag = false;
            }

            GetComponent<BlockLight>().Untapped();

            //undoを記録
            if (undoTemp.x != gridPosition.x || undoTemp.y != gridPosition.y)
            {
                PlayManager.Instance.AddUndo(undoTemp);
                PlayManager.Instance.addMovesCount();
                PlayerPrefs.SetInt("Slide", PlayerPrefs.GetInt("Slide", 0) + 1);
                SoundManager.Instance.SEPlay("BlockHit");
            }

            // Recomputed so the next drag and the snap below use bounds that match the new cell.
            edge_L = BlockManager.Instance.Origin.x + BlockManager.Instance.BlockSize.x * Stage.Instance().edge(this, "Left");
            edge_R = BlockManager.Instance.Origin.x + BlockManager.Instance.BlockSize.x * Stage.Instance().edge(this, "Right");
            edge_U = BlockManager.Instance.Origin.y - BlockManager.Instance.BlockSize.y * Stage.Instance().edge(this, "Up");
            edge_D = BlockManager.Instance.Origin.y - BlockManager.Instance.BlockSize.y * Stage.Instance().edge(this, "Down");

            // Clears the stored touch so a stale position is not read on the next press.
            touch = new Touch();
            isHold = false;

            if (CharacterSprite != null && characterAnimation != null)
            {
                characterAnimation.enabled = false;
            }
            if (PrincessSprite != null && princessAnimation != null)
            {
                princessAnimation.enabled = false;
            }
        }
    }

    /// <summary>
    /// Rounds the local position to the nearest multiple of BlockSize (x 230 with BlockSize 100
    /// targets 200), clamping only when rounding would push past an edge in the direction of
    /// travel. It then lerps over snapTime, sets the exact target and clears isDrag last.
    /// </summary>
    IEnumerator SnappingMotion()
    {
        Vector2 startPos = transform.parent.localPosition;
        float startTime = Time.time;
        float currentTime = Time.time;
        Vector2 toPos = new Vector2(Mathf.RoundToInt(startPos.x / BlockManager.Instance.BlockSize.x) * BlockManager.Instance.BlockSize.x, Mathf.RoundToInt(startPos.y / BlockManager.Instance.BlockSize.y) * BlockManager.Instance.BlockSize.y);
        if (toPos.x - startPos.x > 0 && toPos.x > edge_R)
        {
            toPos.x = edge_R;
        }
        if (toPos.x - startPos.x < 0 && toPos.x < edge_L)
        {
            toPos.x = edge_L;
        }
        if (toPos.y - startPos.y > 0 && toPos.y > edge_U)
        {
            toPos.y = edge_U;
        }
        if (toPos.y - startPos.y < 0 && toPos.y < edge_D)
        {
            toPos.y = edge_D;
        }

        while (currentTime - startTime < snapTime)
        {
            currentTime = Time.time;
            transform.parent.localPosition = Vector2.Lerp(startPos, toPos, (currentTime - startTime) / snapTime);
            yield return null;
        }

        transform.parent.localPosition = toPos;
        // Resets the enemy break-by-block state through BlockManager once the block has settled.
        BlockManager.Instance.setEnemyBrokenByBlock(false);

        isDrag = false;

        yield return null;
    }

    /// <summary>
    /// Handles NGUI's click message; only breakable-by-tap blocks respond. They break, play the
    /// sound and have the breakable state reset through BlockManager.
    /// </summary>
    void OnClick()
    {
        if (canBrokenByTap)
        {
            BreakBlock();
            SoundManager.Instance.SEPlay("BreakEnemy");
            BlockManager.Instance.setBroken(false);
        }
    }

    /// <summary>
    /// Keeps the collider disabled for the block's first frame.
    /// </summary>
    IEnumerator colliderInit()
    {
        GetComponent<BoxCollider>().enabled = false;
        yield return null;
        GetComponent<BoxCollider>().enabled = true;
        yield return null;
    }

    /// <summary>
    /// Jumps the parent straight to the undo cell (local x = Origin.x + x * BlockSize.x) and asks
    /// PlayManager to lower the move count.
    /// </summary>
    public void UndoBlock(PlayManager.Undo undo)
    {
        transform.parent.localPosition = new Vector2(BlockManager.Instance.Origin.x + undo.x * BlockManager.Instance.BlockSize.x, BlockManager.Instance.Origin.y - undo.y * BlockManager.Instance.BlockSize.y);
        play_Manager.SendMessage("minusMovesCount");
    }

    /// <summary>
    /// Same target as UndoBlock, but reached through a 0.01-second lerp.
    /// </summary>
    public void UndoBlockAnimation(PlayManager.Undo undo)
    {
        Vector2 startPos = transform.parent.localPosition;
        Vector2 toPos = new Vector2(BlockManager.Instance.Origin.x + undo.x * BlockManager.Instance.BlockSize.x, BlockManager.Instance.Origin.y - undo.y * BlockManager.Instance.BlockSize.y);

        StartCoroutine(MoveBlock(gameObject, startPos, toPos, 0.01f));

        play_Manager.SendMessage("minusMovesCount");
    }

    /// <summary>
    /// Lerp runs until the elapsed time reaches the given duration; Lerp clamps t, so a last frame
    /// past the duration lands exactly on toPos.
    /// </summary>
    IEnumerator MoveBlock(GameObject block, Vector2 startPos, Vector2 toPos, float time)
    {
        float startTime = Time.time;
        float currentTime = Time.time;

        while (currentTime - startTime < time)
        {
            currentTime = Time.time;
            block.transform.parent.localPosition = Vector3.Lerp(startPos, toPos, (currentTime - startTime) / time);
            yield return null;
        }
    }

    void judgeBreakable()
    {
        if (!isEnemy)
        {
            Stage.Instance().judgeEnemyNeighbor(this);
        }
    }

    void nobreakableEnemy()
    {
        if (!isEnemy)
        {
            Stage.Instance().nobreakableEnemy();
        }
    }

    /// <summary>
    /// ブロックを壊す
    /// </summary>
    public void BreakBlock()
    {
        StartCoroutine(breakBlockCoroutine());

    }

    /// <summary>
    /// Disables the collider, tweens every child of the parent from this sprite's colour to white
    /// over 0.1 s, then fades them all to 0 alpha over 0.4 s, and destroys the parent. Each stage
    /// waits on the first child's tween, and list index i always matches child i because one entry
    /// is added per child.
    /// </summary>
    IEnumerator breakBlockCoroutine()
    {
        GetComponent<BoxCollider>().enabled = false;

        List<TweenColor> tcList = new List<TweenColor>();
        for (int i = 0; i < transform.parent.childCount; i++)
        {
            if (transform.parent.GetChild(i).GetComponent<TweenColor>() == null)
            {
                tcList.Add(transform.parent.GetChild(i).gameObject.AddComponent<TweenColor>());
            }
            else
            {
                tcList.Add(transform.parent.GetChild(i).GetComponent<TweenColor>());
            }
            StartCoroutine(TweenColorUtil.Instance.Change(tcList[i], 0.1f, GetComponent<UISprite>().color, Color.white));
        }

        while (tcList[0].enabled)
        {
            yield return null;
        }

        List<TweenAlpha> taList = new List<TweenAlpha>();
        for (int i = 0; i < transform.parent.childCount; i++)
        {
            if (transform.parent.GetChild(i).GetComponent<TweenAlpha>() == null)
            {
                taList.Add(transform.parent.GetChild(i).gameObject.AddComponent<TweenAlpha>());
            }
            else
            {
                taList.Add(transform.parent.GetChild(i).GetComponent<TweenAlpha>());
            }
            StartCoroutine(TweenAlphaUtil.Instance.Hide(taList[i], 0.4f, 0));
        }

        while (taList[0].enabled)
        {
            yield return null;
        }

        Destroy(transform.parent.gameObject);

        yield return null;
    }

    /// <summary>
    /// Moves the whole block half of BlastSpeed per frame along direction until the sprite
    /// coroutine disables CharacterSprite, then deactivates the parent.
    /// </summary>
    IEnumerator blastEnemy(Vector2 direction)
    {
        GetComponent<Collider>().enabled = false;

        StartCoroutine(blastEnemyCharacterSprite(direction));

        while (CharacterSprite.enabled)
        {
            transform.localPosition += (Vector3)direction * BlastSpeed / 2;
            ShadowSprite.gameObject.SetActive(false);
            yield return null;
        }

        transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// First phase: the sprite flies toward a screen point along direction while scaling to
    /// BlastLargeTo and rotating to BlastRotateTo. The target is set only when direction is within
    /// 1 degree of up, down, left or right.
    /// </summary>
    IEnumerator blastEnemyCharacterSprite(Vector2 direction)
    {
        TweenPosition tp = CharacterSprite.gameObject.AddComponent<TweenPosition>();
        TweenScale ts = CharacterSprite.gameObject.AddComponent<TweenScale>();
        TweenRotation tr = CharacterSprite.gameObject.AddComponent<TweenRotation>();
        TweenAlpha ta = CrackSprite.gameObject.AddComponent<TweenAlpha>();

        tp.from = CharacterSprite.transform.localPosition;

        if (Vector2.Angle(direction, Vector2.up) < 1)
        {
            // The screen point is converted to world space, then into the parent's local space,
            // and only the moving axis is kept.
            Vector3 characterToPosInCamera = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height * (BlastMoveTo + 1) / 2, 0f));
            tp.to = transform.parent.InverseTransformPoint(characterToPosInCamera);
            tp.to = new Vector3(CharacterSprite.transform.localPosition.x, tp.to.y);
        }
        else if (Vector2.Angle(direction, -Vector2.up) < 1)
        {
            Vector3 characterToPosInCamera = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height * (-BlastMoveTo + 1) / 2, 0f));
            tp.to = transform.parent.InverseTransformPoint(characterToPosInCamera);
            tp.to = new Vector3(CharacterSprite.transform.localPosition.x, tp.to.y);
        }
        else if (Vector2.Angle(direction, -Vector2.right) < 1)
        {
            Vector3 characterToPosInCamera = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * (-BlastMoveTo + 1) / 2, Screen.height / 2f, 0f));
            tp.to = transform.parent.InverseTransformPoint(characterToPosInCamera);
            tp.to = new Vector3(tp.to.x, CharacterSprite.transform.localPosition.y);
        }
        else if (Vector2.Angle(direction, Vector2.right) < 1)
        {
            Vector3 characterToPosInCamera = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * (BlastMoveTo + 1) / 2, Screen.height / 2f, 0f));
            tp.to = transform.parent.InverseTransformPoint(characterToPosInCamera);
            tp.to = new Vector3(tp.to.x, CharacterSprite.transform.localPosition.y);
        }

        tp.duration = BlastDuration;
        tp.method = UITweener.Method.EaseOut;
        tp.ignoreTimeScale = false;
        tp.ResetToBeginning();
        tp.enabled = true;

        ts.from = CharacterSprite.transform.localScale;
        ts.to = new Vector3(BlastLargeTo, BlastLargeTo, 1f);
        ts.duration = BlastDuration;
        ts.ignoreTimeScale = false;
        ts.ResetToBeginning();
        ts.enabled = true;

        tr.from = CharacterSprite.transform.localRotation.eulerAngles;
        tr.to = new Vector3(0f, 0f, BlastRotateTo);
        tr.duration = BlastDuration;
        tr.ignoreTimeScale = false;
        tr.ResetToBeginning();
        tr.enabled = true;

        while (tp.enabled)
        {
            yield return null;
        }

        // After the flight the crack appears where the sprite stopped.
        CrackSprite.transform.localPosition = CharacterSprite.transform.localPosition;
        CrackSprite.gameObject.SetActive(true);

        // Every widget not named "Sprite" gains Column times depthMultiplier, putting it above any
        // row's depth.
        UIWidget[] widget = transform.parent.GetComponentsInChildren<UIWidget>();
        for (int i = 0; i < widget.Length; i++)
        {
            if (widget[i].transform.name != "Sprite")
            {
                widget[i].depth += BlockManager.Instance.Column * depthMultiplier;
            }
        }

        // Second phase: after StopToDrop seconds the sprite falls 1000 units while the crack fades
        // from 1 to 0 over the same DropTime.
        tp.from = CharacterSprite.transform.localPosition;
        tp.to = CharacterSprite.transform.localPosition + Vector3.down * 1000f;
        tp.delay = StopToDrop;
        tp.duration = DropTime;
        tp.method = UITweener.Method.EaseIn;
        tp.ResetToBeginning();
        tp.enabled = true;

        ta.from = 1f;
        ta.to = 0f;
        ta.delay = StopToDrop;
        ta.duration = DropTime;
        ta.ignoreTimeScale = false;
        ta.ResetToBeginning();
        ta.enabled = true;

        while (tp.enabled)
        {
            yield return null;
        }

        // Disabling the sprite ends the loop in blastEnemy.
        CharacterSprite.enabled = false;
    }

    /// <summary>
    /// Records an item undo with the pusher's hold state, then plays the fade-out break.
    /// </summary>
    void breakItemBlock(bool isHold)
    {
        GetComponent<BoxCollider>().enabled = false;
        SoundManager.Instance.SEPlay("BreakItem");
        PlayManager.Instance.AddUndoItem(id, gridPosition.x, gridPosition.y, isHold);
        BreakBlock();
    }

    /// <summary>
    /// Records an enemy undo, spawns coins at the block under the parent's grandparent with the
    /// stage's coin count, then blasts away from the pushing block (the negated enemy-to-block
    /// vector) or fades out, depending on enemyType.
    /// </summary>
    void breakEnemyBlock(Vector2 enemyToBlock, bool isHold)
    {
        PlayManager.Instance.AddUndoEnemy(id, gridPosition.x, gridPosition.y, isHold);
        GetComponent<BoxCollider>().enabled = false;
        coinIns = Instantiate(CoinPrefab);
        coinIns.transform.parent = transform.parent.parent.parent;
        coinIns.transform.position = transform.parent.position;
        coinIns.GetComponent<CoinController>().RegisterCoins(BlockManager.Instance.enemyCoin(GameManager.Instance.CurrentStageNum));

        switch (enemyType)
        {
            case (int)EnemyType.Monster:
                StartCoroutine(blastEnemy(-enemyToBlock));
                SoundManager.Instance.SEPlay("BreakEnemy");
                break;
            case (int)EnemyType.NoMonster:
                BreakBlock();
                SoundManager.Instance.SEPlay("BreakPlant");
                break;
        }
    }


    /// <summary>
    /// Applies only to plain blocks; enemies, treasure and unit blocks ignore it.
    /// </summary>
    public void setBroken(bool canBrokenByTap)
    {
        if (!isEnemy && !isTreasure && !isMyUnitBlock)
        {
            this.canBrokenByTap = canBrokenByTap;
        }
    }

    /// <summary>
    /// Applies only to enemies, despite the parameter name.
    /// </summary>
    public void setBrokenbyBlock(bool canBrokenByTap)
    {
        if (isEnemy)
        {
            canBrokenByBlock = canBrokenByTap;
        }
    }

    /// <summary>
    /// ドラッグ、初期座標を指定したいときに使う(グリッド指定とドットが違う場合あり)
    /// </summary>
    public Vector2Int gridPosition
    {
        // Cell from local position: with Origin (-300, 400), BlockSize 100 and local (-100, 200)
        // this gives (2, 2), since y counts downward.
        get
        {
            int x = Mathf.RoundToInt((transform.parent.localPosition.x - BlockManager.Instance.Origin.x) / BlockManager.Instance.BlockSize.x);
            int y = Mathf.RoundToInt(-(transform.parent.localPosition.y - BlockManager.Instance.Origin.y) / BlockManager.Instance.BlockSize.y);
            return new Vector2Int(x, y);
        }
        set
        {
            // Inverse of the getter: cell (2, 2) maps back to local (-100, 200) with the numbers
            // above.
            transform.parent.localPosition = new Vector2(value.x * BlockManager.Instance.BlockSize.x + BlockManager.Instance.Origin.x, -value.y * BlockManager.Instance.BlockSize.y + BlockManager.Instance.Origin.y);
        }
    }

    /// <summary>
    /// 自分の大きさを縦横グリッド数で見る
    /// </summary>
    public Vector2Int gridSize
    {
        get
        {
            // Cells covered by the widget, rounded: a 100x300 widget with 100x100 cells gives (1,
            // 3).
            int x = Mathf.RoundToInt(widget.localSize.x / BlockManager.Instance.BlockSize.x);
            int y = Mathf.RoundToInt(widget.localSize.y / BlockManager.Instance.BlockSize.y);
            return new Vector2Int(x, y);
        }
        set
        {
            transform.parent.localPosition = new Vector2(value.x * BlockManager.Instance.BlockSize.x, value.y * BlockManager.Instance.BlockSize.y);
        }
    }

    public void setCollider(bool isOn)
    {
        GetComponent<BoxCollider>().enabled = isOn;
    }

    /// <summary>
    /// A unit block entering the object named "Goal" stops snapping on release. Enemy and item
    /// blocks are recognised by their parent's name.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        if (col.name == "Goal")
        {
            if (isMyUnitBlock)
            {
                isGoal = true;
            }
        }

        if (transform.parent.name.Contains("Enemy_block"))
        {
            BlockController opponentBlock = col.gameObject.GetComponent<BlockController>();
            if (opponentBlock != null)
            {
                Vector2 enemyToBlock = col.transform.position - transform.position;
                float theta = Vector2.Angle(enemyToBlock, (opponentBlock.isVertical ? Vector2.up : Vector2.right));//敵から見てブロックが存在する方角と、ブロックの動き方向のなす角

                // The contact must lie along the other block's axis of movement, within 1 degree
                // either way, so side-swipes from a perpendicular block are ignored.
                if (theta < 1 || theta > 179)
                {
                    if (canBrokenByBlock)
                    {
                        // Breaks when weakItem is WEAK_ALL and the equipped item is a weapon, when
                        // weakItem names the equipped item, or when weakItem is WEAK_NOWEAPON.
                        if ((weakItem == WEAK_ALL && DataManager.Instance.itemDataAt(GameManager.Instance.EquipID).isWeapon || weakItem != WEAK_ALL && weakItem == GameManager.Instance.EquipID || weakItem == WEAK_NOWEAPON))
                        {
                            breakEnemyBlock(enemyToBlock, opponentBlock.isHold);
                            SoundManager.Instance.SEPlay("BreakEnemy");

                            // Clears this enemy's object from Stage's initial block list and ends
                            // the pusher's drag so it snaps now.
                            Stage.Instance().InitBlockList[id].gameObject = null;

                            if (opponentBlock.isDrag)
                            {
                                opponentBlock.released();
                            }

                            // Lights the item icon only when the break came from the enemy's
                            // specific weakness.
                            if (weakItem != WEAK_ALL && weakItem == GameManager.Instance.EquipID)
                            {
                                PlayManager.Instance.lightItemIcon();
                            }
                        }
                    }

                    // A unit block hitting an enemy along its axis is reported to QuestManager
                    // whether or not the enemy broke.
                    if (opponentBlock.isMyUnitBlock)
                    {
                        QuestManager.Instance.myunitHitEnemy(true);
                    }
                }

            }
        }

        if (transform.parent.name.Contains("Item_block"))
        {
            BlockController opponentBlock = col.gameObject.GetComponent<BlockController>();
            if (opponentBlock != null)
            {
                Vector2 enemyToBlock = col.transform.position - transform.position;
                float theta = Vector2.Angle(enemyToBlock, (opponentBlock.isVertical ? Vector2.up : Vector2.right));//敵から見てブロックが存在する方角と、ブロックの動き方向のなす角

                // An aligned push always breaks an item block and releases the pusher.
                if (theta < 1 || theta > 179)
                {
                    breakItemBlock(opponentBlock.isHold);

                    opponentBlock.released();
                }
            }
        }
    }

    void OnTriggerExit(Collider col)
    {

    }

    bool isInCamera(GameObject go)
    {
        // Viewport coordinates with a 0.25 margin: x -0.2 counts as visible, -0.3 does not.
        Vector3 screenPoint = Camera.main.WorldToViewportPoint(go.transform.position);
        float sizeParam = 0.25f;
        if (screenPoint.x < -sizeParam || screenPoint.x > 1.0f + sizeParam || screenPoint.y < -sizeParam || screenPoint.y > 1.0f + sizeParam)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Pausing freezes both animations by setting their frame rate to 0; resuming restores the
    /// saved rates after 0.1 seconds through Invoke.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            if (CharacterSprite != null)
            {
                CharacterSprite.GetComponent<UISpriteAnimation>().framesPerSecond = 0;
            }
            if (PrincessSprite != null)
            {
                PrincessSprite.GetComponent<UISpriteAnimation>().framesPerSecond = 0;
            }
        }
        else
        {
            Invoke("returnFromBackGround", 0.1f);
        }
    }

    void returnFromBackGround()
    {
        if (CharacterSprite != null)
        {
            CharacterSprite.GetComponent<UISpriteAnimation>().framesPerSecond = fps;

        }
        if (PrincessSprite != null)
        {
            PrincessSprite.GetComponent<UISpriteAnimation>().framesPerSecond = fps_princess;
        }
    }


    void OnGUI()
    {
    }

}
