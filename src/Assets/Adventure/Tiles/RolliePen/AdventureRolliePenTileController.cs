/*
 * Builds and runs a maze tile with a pen in its centre: the bug walks in, the pen's two wood gates
 * shut, and rollie balls bounce around at a speed set by the level. OnTileBuild lays out the open
 * 5x5 maze, the pen gates, a locked exit gate, the key carried by RollieWithKey, the balls and a
 * navigation grid. OnTileStart hooks the bug's collisions and sends the key-carrying rollie
 * running along its path. Each ball the bug hits becomes a rollie that flees away from the bug,
 * and the last one drops the key. Picking up the key reopens the pen gates, and the opened locked
 * gate enables the tile transition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdventureRolliePenTileController : AdventureMazeTileController
{
    public static TileMetaDataStruct MetaData
    {
        get { return new TileMetaDataStruct(TileIdEnum.RolliePenTileId, TileIdEnum.RolliePenTileId, 1, LevelEnum.CopperLevel, false, true, true, "FastStyle"); }
    }

    /// <summary>
    /// Its child named "GateKey" is the key; the rollie itself walks rolliePath at tile start and
    /// is then deactivated.
    /// </summary>
    public WalkingBugController RollieWithKey;

    public GameObject[] LockedGatePrefabs;
    public GameObject GatePrefab;
    public GameObject RolliePrefab;
    public GameObject RollieBallPrefab;

    private AdventureGateController gate;
    /// <summary>
    /// Index 0 and 1 sit on opposite sides of the pen; they open at build time, close in BugEntered
    /// and reopen in KeyAcquired.
    /// </summary>
    private AdventureWoodGateController[] gates = new AdventureWoodGateController[2];
    private bool hasKey = false;
    private GameObject key;
    private bool hasBugEntered = false;
    private Vector3[] rolliePath;
    /// <summary>
    /// Collected balls are set to null here, so the count of non-null entries is how many remain.
    /// </summary>
    private Rigidbody[] rollieBalls;
    private Vector3[] navigationGridToFlee;
    /// <summary>
    /// Overwritten in OnTileBuild; the 500 default stays for any level the switch does not list.
    /// </summary>
    private float levelingRollieSpeed = 500f;

    protected override void OnTileBuild()
    {
        // Levels missing from the switch keep 4 balls; every count used must not exceed the number
        // of start positions, since each ball indexes startPositions.
        int rollieBallCount = 4;

        // For example SilverLevel gives 10 balls launched at 625 units per second.
        switch (gameController.Adventure.Level)
        {
            case LevelEnum.WoodLevel:
                rollieBallCount = 6;
                levelingRollieSpeed = 500f;
                break;
            case LevelEnum.CopperLevel:
                rollieBallCount = 8;
                levelingRollieSpeed = 575f;
                break;
            case LevelEnum.SilverLevel:
                rollieBallCount = 10;
                levelingRollieSpeed = 625f;
                break;
            case LevelEnum.PlatinumLevel:
                rollieBallCount = 12;
                levelingRollieSpeed = 700f;
                break;
            case LevelEnum.GoldLevel:
                rollieBallCount = 14;
                levelingRollieSpeed = 800f;
                break;
        }

        //---
        // setup maze generation
        //---
        exitPosition = RandomExitPosition(ExitSide, EntrySide, EntryPosition);
        MazeGenerator.Maze maze = new MazeGenerator.Maze(5, 5, EntryPosition.X, EntryPosition.Y, exitPosition.X, exitPosition.Y);
        // Removing all inner walls turns the grid into one open pen; only the entry and exit outer
        // walls are opened next.
        maze.KnockDownInnerWalls();
        switch (EntrySide)
        {
            case TileSideEnum.NorthSide: maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.NORTH); break;
            case TileSideEnum.SouthSide: maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.SOUTH); break;
            case TileSideEnum.EastSide: maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.EAST); break;
            case TileSideEnum.WestSide: maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.WEST); break;
        }
        switch (ExitSide)
        {
            case TileSideEnum.NorthSide: maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.NORTH); break;
            case TileSideEnum.SouthSide: maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.SOUTH); break;
            case TileSideEnum.EastSide: maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.EAST); break;
            case TileSideEnum.WestSide: maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.WEST); break;
        }
        // Covers x and y from 1 to 3, skipping the corner cells.
        for (int x = 1; x < maze.Width - 1; x++)
        {
            maze.AddWall(x, 0, MazeGenerator.NORTH);
            maze.AddWall(x, maze.Height - 1, MazeGenerator.SOUTH);
        }
        for (int y = 1; y < maze.Width - 1; y++)
        {
            maze.AddWall(0, y, MazeGenerator.EAST);
            maze.AddWall(maze.Width - 1, y, MazeGenerator.WEST);
        }

        //---
        // setup bug barriers and gates
        //---
        switch (EntrySide)
        {
            // The pen's openings go in the middle column for north or south entry and the middle
            // row for east or west, each gate placed half a cell out from its cell at z -40 and
            // rotated to face across the opening.
            case TileSideEnum.NorthSide:
            case TileSideEnum.SouthSide:
                maze.KnockDownWall(2, 0, MazeGenerator.NORTH);
                maze.KnockDownWall(2, maze.Height - 1, MazeGenerator.SOUTH);
                gates[0] = gateAdd(CellPosition(2, 0) + new Vector3(0, CellHeight * 0.5f, -40), new Vector3(0, 0, 90));
                gates[1] = gateAdd(CellPosition(2, maze.Height - 1) + new Vector3(0, -CellHeight * 0.5f, -40), new Vector3(0, 0, -90));
                break;
            case TileSideEnum.EastSide:
            case TileSideEnum.WestSide:
                maze.KnockDownWall(0, 2, MazeGenerator.EAST);
                maze.KnockDownWall(maze.Width - 1, 2, MazeGenerator.WEST);
                gates[0] = gateAdd(CellPosition(0, 2) + new Vector3(CellWidth * 0.5f, 0, -40), new Vector3(0, 0, 0));
                gates[1] = gateAdd(CellPosition(maze.Width - 1, 2) + new Vector3(-CellWidth * 0.5f, 0, -40), new Vector3(0, 0, 180));
                break;
        }
        // Both wood gates are shown without signs.
        gates[0].SignRemove();
        gates[1].SignRemove();

        //---
        // draw maze
        //---
        OnTileBuild(maze);

        //---
        // setup key, locked gate
        //---
        GameObject lockedGatePrefab = LockedGatePrefabs[UnityEngine.Random.Range(0, LockedGatePrefabs.Length)];
        // Random.Range with int arguments excludes the upper bound, so any prefab in the array can
        // be picked.
        GameObject gateInstance = Instantiate(lockedGatePrefab) as GameObject;
        addGateToTransition(gateInstance.transform);
        gate = gateInstance.GetComponent<AdventureGateController>();
        gate.OnSignApproached += GateSignApproached;
        gate.OnOpened += GateOpened;

        // The key's collider stays off so it cannot be picked up before every ball is collected; a
        // copy is shown on the locked gate's sign.
        key = RollieWithKey.transform.FindChild("GateKey").gameObject;
        key.collider.enabled = false;
        GameObject keyInstance = Instantiate(key.gameObject) as GameObject;
        gate.SignDisplayItem = keyInstance;


        //---
        // setup Rollie paths
        //---
        Transform barriers = transform.FindChild("Barriers");
        // Rotates the barrier layout to match the entry side; SouthSide uses the unrotated layout.
        switch (EntrySide)
        {
            case TileSideEnum.NorthSide:
                barriers.Rotate(0, 0, 180);
                break;
            case TileSideEnum.EastSide:
                barriers.Rotate(0, 0, 90);
                break;
            case TileSideEnum.WestSide:
                barriers.Rotate(0, 0, -90);
                break;
        }
        Transform rolliePathTransform = barriers.FindChild("RolliePath");
        Vector3 rolliePathGoal = barriers.FindChild("RolliePathGoal").position;
        // The path runs from the entry cell to the goal and needs at least three points, since the
        // rollie faces along the second-to-third segment minus 90 degrees.
        rolliePath = PathController.FindPath(rolliePathTransform, CellPosition(EntryPosition.X, EntryPosition.Y), rolliePathGoal);
        RollieWithKey.transform.position = rolliePath[0];
        RollieWithKey.transform.eulerAngles = new Vector3(0, 0, PathController.AngleBetween(rolliePath[1], rolliePath[2]) - 90.0f);

        //---
        // spawn Rollies
        //---
        PathController rolliePenPath = barriers.FindChild("RollieStartPositions").GetComponent<PathController>();
        Vector3[] startPositions = PathController.RandomizePositions(rolliePenPath.Points());
        rollieBalls = new Rigidbody[rollieBallCount];
        for (int i = 0; i < rollieBallCount; i++)
        {
            GameObject rollieBallInstance = Instantiate(RollieBallPrefab) as GameObject;
            rollieBallInstance.SetActive(true);
            // BugCollisionEnter recognises balls by this exact name.
            rollieBallInstance.name = "RollieBall";
            rollieBallInstance.transform.parent = transform;
            rollieBallInstance.transform.Rotate(UnityEngine.Random.value * 360, UnityEngine.Random.value * 360, UnityEngine.Random.value * 360);
            rollieBallInstance.transform.position = startPositions[i];
            rollieBallInstance.GetComponent<RolliePenRollieController>().GameController = gameController;
            rollieBalls[i] = rollieBallInstance.rigidbody;
        }
        // Also reaches the balls just parented to the tile, so each gets the audio manager.
        RolliePenRollieController[] rollies = GetComponentsInChildren<RolliePenRollieController>();
        foreach (var rollie in rollies)
        {
            rollie.AudioManager = audioManager;
        }

        key.GetComponent<AdventureGateKeyController>().OnAcquire += KeyAcquired;

        //---
        // setup pathing that Rollie uses
        //---
        Vector3 navigationGridOrigin = BottomLeft + new Vector3(-512, -512, 0);
        // The grid starts 512 units left of and below BottomLeft and is enlarged on both axes, so
        // flee paths can run past the tile's edges.
        Vector2 navigationGridSize   = Size       + new Vector2(kCameraPanSpeed, kCameraPanSpeed);
        Vector2 navigationGridSpacing = new Vector2(kTileSpacing, kTileSpacing);
        navigationGridToFlee = PathController.NavigationGridCreate(navigationGridOrigin, navigationGridSize, navigationGridSpacing);
    }

    /// <summary>
    /// The collision handler added here is removed in OnTileExited; the key holder's flee runs
    /// concurrently and the method returns 0.5 s after starting it.
    /// </summary>
    protected override IEnumerator OnTileStart()
    {
        yield return StartCoroutine(base.OnTileStart());
        
        gameController.Bug.GetComponent<BugHitController>().CollisionEnter += BugCollisionEnter;

        //---
        // Rollie yells, Whoa, Hey, ... then Rollies fly out
        //---
        yield return new WaitForSeconds(0.2f);
        RollieWithKey.GetComponent<ActorController>().EmitExclamation(0.5f, gameController.Bug.transform.position, 80);
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(rollieFlee());
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Starts the gate's Open coroutine with true and does not wait for it; the gate stays open
    /// until BugEntered closes it.
    /// </summary>
    private AdventureWoodGateController gateAdd(Vector3 position, Vector3 eulerAngles)
    {
        GameObject gate = Instantiate(GatePrefab) as GameObject;
        gate.transform.parent = transform;
        gate.transform.position = position;
        gate.transform.localEulerAngles = eulerAngles;
        AdventureWoodGateController gateController = gate.GetComponent<AdventureWoodGateController>();
        StartCoroutine(gateController.Open(true));
        return gateController;
    }

    /// <summary>
    /// Undoes the subscription made in OnTileStart once the base exit has finished.
    /// </summary>
    protected override IEnumerator OnTileExited()
    {
        yield return StartCoroutine(base.OnTileExited());
        gameController.Bug.GetComponent<BugHitController>().CollisionEnter -= BugCollisionEnter;
        yield break;
    }

    /// <summary>
    /// Input is off while the pen closes; both gates close together but only the second is awaited
    /// before the balls launch. hasBugEntered then switches ShowHelp away from the pen path.
    /// </summary>
    public IEnumerator BugEntered()
    {
        gameController.IsEnabled = false;
        transform.FindChild("Barriers/Entry").collider.enabled = false;
        StartCoroutine(gates[0].Close(false));
        yield return StartCoroutine(gates[1].Close(false));
        StartCoroutine(rolliesLaunch());
        gameController.IsEnabled = true;
        hasBugEntered = true;
    }

    private void BugCollisionEnter(Collision obj)
    {
        // Only objects named "RollieBall" count; other collisions are ignored.
        if (obj.transform.name == "RollieBall")
        {
            StartCoroutine(rollieFlee(obj.transform));
        }
    }

    private IEnumerator rollieFlee()
    {
        RollieWithKey.AutoFace();
        float duration = PathController.PathLength(rolliePath) / kCameraPanSpeed;
        yield return StartCoroutine(Vector3Easing.MovePath(RollieWithKey.transform, rolliePath, duration));
        RollieWithKey.gameObject.SetActive(false);
    }

    /// <summary>
    /// Turns a collected ball into a rollie that runs off. z is moved to the bug's plane so the
    /// rollie and path share the bug's depth.
    /// </summary>
    private IEnumerator rollieFlee(Transform rollieTransform)
    {
        Vector3 position = rollieTransform.position;
        position.z = kEnvironmentBugZ;
        Rigidbody rollieRigidbody = rollieTransform.rigidbody;

        //---
        // remove Rollie for array, check remaining
        //---
        int remainingCount = 0;
        // Nulls the matching entry and counts the rest in one pass; with 8 balls and 7 already
        // collected, the last hit leaves remainingCount 0, plays "Right" and drops the key below.
        for (int i = 0; i < rollieBalls.Length; i++)
        {
            if (rollieBalls[i] != null && rollieBalls[i].Equals(rollieRigidbody))
                    rollieBalls[i] = null;
            if (rollieBalls[i] != null) remainingCount++;
        }
        if (remainingCount > 0)
        {
            AudioManager.Play("NotIt");
        }
        else
        {
            gameController.AudioManager.Play("Right");
        }
        Destroy(rollieTransform.gameObject);
        
        //---
        // create Rollie from maze
        //---
        GameObject rollieObject = Instantiate(RolliePrefab) as GameObject;
        // The rollie appears squashed to half height and grows to full size over 0.15 s.
        rollieObject.SetActive(true);
        rollieObject.transform.parent = transform;
        rollieObject.transform.position = position;
        rollieObject.transform.localScale = new Vector3(1.0f, 0.5f, 1.0f);
        rollieObject.GetComponent<WalkingBugController>().AutoFace();
        yield return StartCoroutine(Vector3Easing.ScaleTo(rollieObject.transform, new Vector3(1, 1, 1), 0.15f));

        //---
        // unlock the gate if all rollies collected
        //---
        if (remainingCount < 1)
        {
            // Moves the key off RollieWithKey, which is inactive after its own flee, onto the tile
            // at the last ball's position and makes it collectable.
            key.transform.parent = transform;
            key.transform.position = new Vector3(position.x, position.y, kEnvironmentKeyZ);
            key.collider.enabled = true;
            key.SetActive(true);
        }

        //---
        // determine and follow path pulled by upward force
        //---
        Vector3 projectedPoint = position - gameController.Bug.transform.position;
        // The target is a point 20480 units from the world origin in the direction from the bug to
        // this rollie; zeroing z keeps the direction in the x,y plane.
        projectedPoint.z = 0;
        projectedPoint = projectedPoint.normalized * 2048 * 10;
        Vector3[] fleePath = PathController.NavigationGridFindPath(navigationGridToFlee, position, projectedPoint);
        // remove last node, remove end nodes with only two colinear nodes
        fleePath = PathController.ModifyPath(fleePath, 0, fleePath.Length - 2);
        // smooth if using a bezier path
        fleePath = PathController.EqualizeBezierPath(fleePath, 100);
        // extend first and last nodes
        fleePath = PathController.ModifyPath(fleePath, 0, fleePath.Length - 1, extendFirst: true, extendLast: true);
        // Moves at 1500 units per second, so a 3000-unit path takes 2 s; the rollie is destroyed
        // on arrival.
        float duration = PathController.PathLength(fleePath) / 1500;
        yield return StartCoroutine(Vector3Easing.MovePath(rollieObject.transform, fleePath, duration));
        Destroy(rollieObject);
    }

    /// <summary>
    /// Gives every ball a random planar direction at the level speed; the first loop assumes no
    /// ball has been collected yet, as it does not skip nulls.
    /// </summary>
    private IEnumerator rolliesLaunch()
    {
        float speed = levelingRollieSpeed;
        foreach (var rollieBall in rollieBalls)
        {
            Vector3 velocity = Vector3.zero;
            // A zero vector would stay zero after normalizing, so it is redrawn.
            while (velocity.Equals(Vector3.zero))
            {
                velocity = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f), 0f);
            }
            velocity = velocity.normalized * speed;
            rollieBall.velocity = velocity;
        }

        // Every third fixed update each remaining ball's speed is reset to the level speed, so
        // collisions change only direction; the loop has no exit of its own.
        while (true)
        {
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            foreach (var rollieBall in rollieBalls)
            {
                if (rollieBall != null)
                {
                    Vector3 velocity = rollieBall.velocity;
                    velocity = velocity.normalized * speed;
                    rollieBall.velocity = velocity;
                }
            }
        }
    }

    /// <summary>
    /// hasKey stops the key-locating help and lets ShowHelp point to the exit; the sign is disabled
    /// and the helper path hidden.
    /// </summary>
    private void KeyAcquired()
    {
        hasKey = true;
        StartCoroutine(gates[0].Open(false));
        StartCoroutine(gates[1].Open(false));
        StartCoroutine(NarrationController.Manager.GoodJob(delay: 2));
        gate.Sign.IsEnabled = false;
        HelperPathHide();
    }

    public void GateSignApproached(AdventureSignController signController)
    {
        // The comparison relies on enum order: at GoldLevel and above no camera hint is given.
        if (!hasKey && gameController.Adventure.Level < LevelEnum.GoldLevel)
        {
            StartCoroutine(locateKey());
        }
    }

    /// <summary>
    /// Input and tracking stay off for the 2 s wait and the pan to the key and back; the target is
    /// clamped by the camera's constraints.
    /// </summary>
    private IEnumerator locateKey()
    {
        gameController.IsEnabled = false;
        gameController.IsTracking = false;
        yield return new WaitForSeconds(2f);
        Vector3 endPosition = cameraController.ConstrainPosition(key.transform.position);
        yield return StartCoroutine(HelperPanAndReturn(endPosition));
        gameController.IsEnabled = true;
        gameController.IsTracking = true;
    }

    public void GateOpened()
    {
        // The tile transition is enabled only once the locked gate reports it opened.
        transitionController.IsEnabled = true;
    }

    public override IEnumerator ShowHelp()
    {
        // Before entry the path leads to cell (2, 2), the pen centre; after the key, to the exit.
        // Between entry and key no help is shown.
        if (!hasBugEntered)
        {
            yield return StartCoroutine(HelperPathShowTo(new Vector2(2, 2)));
        }
        else if (hasKey)
        {
            yield return StartCoroutine(HelperPathShowTo(new Vector2(ExitPosition.X, ExitPosition.Y)));
        }
    }
}
