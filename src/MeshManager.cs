/*
 * Builds a fixed set of flat quad meshes once, when the lazy singleton is first read, and hands
 * them out by WarMeshType plus a left/right flag. It also builds new border meshes on request. The
 * constructor fills a two-level dictionary through InitMesh. Each Init method returns a bool-keyed
 * pair: true holds the left version and false the right, and both keys point at one shared Mesh
 * when no mirroring is needed. GetMeshByType only reads that dictionary, so every caller receives
 * the same cached Mesh objects, and changing one affects them all. The two CreateWarBorderMesh
 * methods instead return a fresh Mesh on every call.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeshManager
{
    /// <summary>
    /// The outer key is the mesh kind and the inner key is isLeft. The dictionary is filled only in
    /// the constructor, so a kind not added in InitMesh can never be looked up.
    /// </summary>
    private Dictionary<WarMeshType, Dictionary<bool, Mesh>> mMeshDict;

    /// <summary>
    /// The constructor is private so the cached meshes are built only through Instance. The
    /// dictionary has to exist before InitMesh adds to it.
    /// </summary>
    private MeshManager()
    {
        mMeshDict = new Dictionary<WarMeshType, Dictionary<bool, Mesh>>();
        
        InitMesh();
    }

    private static MeshManager instance;
    /// <summary>
    /// The first read creates the manager, and with it every cached mesh. Later reads return that
    /// same object.
    /// </summary>
    public static MeshManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new MeshManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// Each kind is added once. Dictionary.Add throws on a repeated key, so listing a kind twice
    /// here would fail during construction. Every kind GetMeshByType can serve must appear in this
    /// list.
    /// </summary>
    private void InitMesh()
    {
        mMeshDict.Add(WarMeshType.PLANE_MESH_ONE_ONE, InitPlaneMeshOneOne());
        mMeshDict.Add(WarMeshType.PLANE_MESH_ONE_ONE_ROTATE, InitPlaneMeshOneOneRotate());
        mMeshDict.Add(WarMeshType.PLANE_STRATEGY_SELECTED_ROTATE, InitPlaneStrategySelectedRotate());

        mMeshDict.Add(WarMeshType.PLANE_LIVE_BAR_TROOP, InitLiveBarTroopMesh());
        mMeshDict.Add(WarMeshType.PLANE_LIVE_BAR_WAR_BASE, InitLiveBarWarBaseMesh());

        mMeshDict.Add(WarMeshType.PLANE_DUST_MAT, InitPlaneDustMesh());

        mMeshDict.Add(WarMeshType.PLANE_STRATEGY_TIPS_PARTICLES, InitStrategyTipsParticlesMesh());

        mMeshDict.Add(WarMeshType.PLANE_BULLET_ARROW, InitBulletArrowMesh());
    }

    // 注意！---- Mesh.uv的注意事项 ----

    // 如果 Mesh.uv[i] = new Vector2(0, 0);
    // 意思是让顶点 vertices[i] (未经过矩阵变换处理的顶点 Vector3) 对应uv坐标的 (0, 0)

    private Dictionary<bool, Mesh> InitPlaneMeshOneOne()
    {
        // Builds a unit quad centred on the origin, with corners at ±0.5. It is built twice, with
        // identical vertices and triangles but different UVs. The vertex order is bottom-left,
        // top-right, bottom-right, top-left, and the two triangles share the diagonal from vertex
        // 0 to vertex 1.
        Dictionary<bool, Mesh> meshDict = new Dictionary<bool, Mesh>();

        // left
        Mesh mesh = new Mesh();
        // HideAndDontSave keeps the mesh out of the hierarchy and out of saved scenes, and Unity
        // does not unload it on its own. These cached meshes therefore stay in memory until they
        // are explicitly destroyed.
        mesh.hideFlags = HideFlags.HideAndDontSave;
        mesh.vertices = new Vector3[]{
				new Vector3(-0.5f, -0.5f, 0),
				new Vector3(0.5f,  0.5f, 0),
				new Vector3(0.5f, -0.5f, 0),
				new Vector3(-0.5f, 0.5f, 0)
			};
        mesh.triangles = new int[]{
                0, 1, 2,
                1, 0, 3
        };
        mesh.uv = new Vector2[]{
				new Vector2 (0, 0),
				new Vector2 (1, 1),
				new Vector2 (1, 0),
				new Vector2 (0, 1)
			};

        // true is the left version; GetMeshByType returns it for its default isLeft value.
        meshDict.Add(true, mesh);

        // right
        Mesh rightMesh = new Mesh();
        rightMesh.hideFlags = HideFlags.HideAndDontSave;
        rightMesh.vertices = new Vector3[]{
				new Vector3(-0.5f, -0.5f, 0),
				new Vector3(0.5f,  0.5f, 0),
				new Vector3(0.5f, -0.5f, 0),
				new Vector3(-0.5f, 0.5f, 0)
			};
        rightMesh.triangles = new int[]{
                0, 1, 2,
                1, 0, 3
        };
        // Mirrored copy: each vertex takes the u of its horizontal opposite. For example,
        // bottom-left (-0.5,-0.5) samples (1,0) instead of (0,0), so the texture appears flipped
        // left to right while v is unchanged.
        rightMesh.uv = new Vector2[]{
				new Vector2 (1, 0),
				new Vector2 (0, 1),
				new Vector2 (0, 0),
				new Vector2 (1, 1)
			};
        // false is the right version, read by GetMeshByType(type, false).
        meshDict.Add(false, rightMesh);

        return meshDict;
    }

    // special mesh // 单向Mesh
    private Dictionary<bool, Mesh> InitPlaneMeshOneOneRotate()
    {
        // Has the same geometry and UVs as the left PLANE_MESH_ONE_ONE quad. It stores that single
        // Mesh under both keys, so the isLeft flag makes no difference for this kind.
        Dictionary<bool, Mesh> meshDict = new Dictionary<bool, Mesh>();

        Mesh mesh = new Mesh();
        mesh.hideFlags = HideFlags.HideAndDontSave;
        mesh.vertices = new Vector3[]{
				new Vector3(-0.5f, -0.5f, 0),
				new Vector3(0.5f,  0.5f, 0),
				new Vector3(0.5f, -0.5f, 0),
				new Vector3(-0.5f, 0.5f, 0)
			};
        mesh.triangles = new int[]{
                0, 1, 2,
                1, 0, 3
        };
        mesh.uv = new Vector2[]{
				new Vector2 (0, 0),
				new Vector2 (1, 1),
				new Vector2 (1, 0),
				new Vector2 (0, 1)
			};

        meshDict.Add(true, mesh);
        meshDict.Add(false, mesh);

        return meshDict;
    }

    private Dictionary<bool, Mesh> InitPlaneStrategySelectedRotate()
    {
        Dictionary<bool, Mesh> meshDict = new Dictionary<bool, Mesh>();

        // grid_half is half the side of the inner square, which is 1.6 units across. grid_border
        // is the thickness of the bracket drawn outside that square.
        float grid_half = 0.8f;
        float grid_border = 0.68f;

        Mesh mesh = new Mesh();
        mesh.hideFlags = HideFlags.HideAndDontSave;
        // Six vertices outline an L-shaped bracket on the left and top of the square. With these
        // values, v0 (-1.48,-0.8), v2 (-0.8,-0.8), v1 (-0.8,0.8) and v3 (-1.48,1.48) form the left
        // arm. v3, v5 (0.8,1.48), v4 (0.8,0.8) and v1 form the top arm. Because v1 and v3 are
        // shared, the arms meet along the diagonal from the inner corner to the outer corner.
        mesh.vertices = new Vector3[]{
				new Vector3(-grid_half - grid_border,         -grid_half, 0),
				new Vector3(-grid_half,         grid_half, 0),
				new Vector3(-grid_half,         -grid_half, 0), 
				new Vector3(-grid_half - grid_border,        grid_half + grid_border, 0),
				new Vector3(grid_half,         grid_half, 0),
				new Vector3(grid_half,          grid_half + grid_border, 0)
			};
        // The first two triangles fill the left arm and the last two fill the top arm.
        mesh.triangles = new int[]{
                0, 1, 2,
                1, 0, 3,
                3 ,5 ,1,
                5, 4, 1
        };
        // The left arm's UVs stay within u 0 to 0.5, and the top arm's stay within v 0.5 to 1.
        // Both arms use (0,1) and (0.5,0.5) at the shared corner vertices, which joins the two
        // texture regions across the diagonal.
        mesh.uv = new Vector2[]{
				new Vector2 (0, 0),
				new Vector2 (0.5f, 0.5f),
				new Vector2 (0.5f, 0),
				new Vector2 (0, 1),
                new Vector2 (1, 0.5f),
                new Vector2 (1, 1)
			};

        // The same Mesh goes under both keys, so the bracket is never mirrored.
        meshDict.Add(true, mesh);
        meshDict.Add(false, mesh);
        
        return meshDict;
    }

    private Dictionary<bool, Mesh> InitPlaneDustMesh()
    {
        // Same vertex order and full 0–1 UVs as the unit quad, but 1.2 units across with corners
        // at ±0.6. One Mesh is shared by both keys.
        Dictionary<bool, Mesh> meshDict = new Dictionary<bool, Mesh>();
        
        Mesh mesh = new Mesh();
        mesh.hideFlags = HideFlags.HideAndDontSave;
        mesh.vertices = new Vector3[]{
				new Vector3(-0.6f, -0.6f, 0),
				new Vector3(0.6f,  0.6f, 0),
				new Vector3(0.6f, -0.6f, 0),
				new Vector3(-0.6f, 0.6f, 0)
			};
        mesh.triangles = new int[]{
                0, 1, 2,
                1, 0, 3
        };
        mesh.uv = new Vector2[]{
				new Vector2 (0, 0),
				new Vector2 (1, 1),
				new Vector2 (1, 0),
				new Vector2 (0, 1)
			};

        meshDict.Add(true, mesh);
        meshDict.Add(false, mesh);
        return meshDict;
    }

    /// <summary>
    /// Thin bar quad, 1 unit wide and 0.156 high (±0.078), with full 0–1 UVs and one Mesh under
    /// both keys. The method is public, but calling it again builds a new Mesh that is not cached.
    /// The cached copy comes from GetMeshByType.
    /// </summary>
    public Dictionary<bool, Mesh> InitLiveBarTroopMesh()
    {
        Dictionary<bool, Mesh> meshDict = new Dictionary<bool, Mesh>();

        Mesh mesh = new Mesh();
        mesh.hideFlags = HideFlags.HideAndDontSave;
        mesh.vertices = new Vector3[]{
				new Vector3(-0.5f, -0.078f, 0),
				new Vector3(0.5f,  0.078f, 0),
				new Vector3(0.5f, -0.078f, 0),
				new Vector3(-0.5f, 0.078f, 0)
			};
        mesh.triangles = new int[]{
                0, 1, 2,
                1, 0, 3
        };
        mesh.uv = new Vector2[]{
				new Vector2 (0, 0),
				new Vector2 (1, 1),
				new Vector2 (1, 0),
				new Vector2 (0, 1)
			};

        meshDict.Add(true, mesh);
        meshDict.Add(false, mesh);
        return meshDict;
    }

    /// <summary>
    /// Bar quad 2 units wide and 0.5 high, with one Mesh shared by both keys.
    /// </summary>
    public Dictionary<bool, Mesh> InitLiveBarWarBaseMesh()
    {
        Dictionary<bool, Mesh> meshDict = new Dictionary<bool, Mesh>();

        float half = 1f;
        float height_half = 0.25f;
        
        Mesh mesh = new Mesh();
        mesh.hideFlags = HideFlags.HideAndDontSave;
        mesh.vertices = new Vector3[]{
				new Vector3(-half,   -height_half, 0),
				new Vector3(half,	 height_half, 0),
				new Vector3(half,   -height_half, 0),
				new Vector3(-half,   height_half, 0)
			};
        mesh.triangles = new int[]{
                0, 1, 2,
                1, 0, 3
        };
        // The UVs take the full texture width but only a quarter of its height. v runs from
        // 0.5*0.75 = 0.375 at the bottom edge to 0.375 + 0.25 = 0.625 at the top, so the bar shows
        // the middle band of its texture.
        mesh.uv = new Vector2[]{
				new Vector2 (0, 0.5f * 0.75f),
				new Vector2 (1, 0.5f * 0.75f + 0.25f),
				new Vector2 (1, 0.5f * 0.75f),
				new Vector2 (0, 0.5f * 0.75f + 0.25f)
			};

        meshDict.Add(true, mesh);
        meshDict.Add(false, mesh);
        return meshDict;
    }

    /// <summary>
    /// Wide quad 4.8 by 1.2 units (a 4:1 aspect), with full 0–1 UVs and one Mesh shared by both
    /// keys.
    /// </summary>
    public Dictionary<bool, Mesh> InitStrategyTipsParticlesMesh()
    {
        Dictionary<bool, Mesh> meshDict = new Dictionary<bool, Mesh>();

        Mesh mesh = new Mesh();
        mesh.hideFlags = HideFlags.HideAndDontSave;
        mesh.vertices = new Vector3[]{
				new Vector3(-2.4f, -0.6f, 0),
				new Vector3(2.4f,  0.6f, 0),
				new Vector3(2.4f, -0.6f, 0),
				new Vector3(-2.4f, 0.6f, 0)
			};
        mesh.triangles = new int[]{
                0, 1, 2,
                1, 0, 3
        };
        mesh.uv = new Vector2[]{
				new Vector2 (0, 0),
				new Vector2 (1, 1),
				new Vector2 (1, 0),
				new Vector2 (0, 1)
			};

        meshDict.Add(true, mesh);
        meshDict.Add(false, mesh);
        return meshDict;
    }

    // 左箭头
    public Dictionary<bool, Mesh> InitBulletArrowMesh()
    {
        // Narrow quad 0.2 wide and 1.6 tall. Its UVs cover only u 7/16 to 9/16 (0.4375 to 0.5625),
        // which is the middle eighth of the texture width at full height.
        Dictionary<bool, Mesh> meshDict = new Dictionary<bool, Mesh>();

        Mesh mesh = new Mesh();
        mesh.hideFlags = HideFlags.HideAndDontSave;
        mesh.vertices = new Vector3[]{
				new Vector3(-0.1f, -0.8f, 0),
				new Vector3(0.1f,  0.8f, 0),
				new Vector3(0.1f, -0.8f, 0),
				new Vector3(-0.1f, 0.8f, 0)
			};
        mesh.triangles = new int[]{
                0, 1, 2,
                1, 0, 3
        };
        mesh.uv = new Vector2[]{
				new Vector2 (7f / 16f, 0),
				new Vector2 (9f / 16f,  1),
				new Vector2 (9f / 16f, 0),
				new Vector2 (7f / 16f, 1)
			};

        meshDict.Add(true, mesh);

        // 右箭头
        Mesh rightMesh = new Mesh();
        rightMesh.hideFlags = HideFlags.HideAndDontSave;
        rightMesh.vertices = new Vector3[]{
				new Vector3(-0.1f, -0.8f, 0),
				new Vector3(0.1f,  0.8f, 0),
				new Vector3(0.1f, -0.8f, 0),
				new Vector3(-0.1f, 0.8f, 0)
			};
        rightMesh.triangles = new int[]{
                0, 1, 2,
                1, 0, 3
        };
        // The right version swaps the two u values at each vertex, so the same strip of texture is
        // drawn mirrored left to right.
        rightMesh.uv = new Vector2[]{
				new Vector2 (9f / 16f, 0),
				new Vector2 (7f / 16f,  1),
				new Vector2 (7f / 16f, 0),
				new Vector2 (9f / 16f, 1)
			};

        meshDict.Add(false, rightMesh);
        return meshDict;
    }

    /// <summary>
    /// Indexes both dictionary levels directly. Every kind built in InitMesh holds both keys, so
    /// either isLeft value works for those kinds. The result is the shared cached Mesh.
    /// </summary>
    public Mesh GetMeshByType(WarMeshType warMeshType, bool isLeft = true)
    {
        return mMeshDict[warMeshType][isLeft];
    }    




    /// <summary>
    /// 创建战局border Mesh
    /// </summary>
    public Mesh CreateWarBorderMesh(float width, float height, float weight)
    {
        // 创建空Mesh
        Mesh m = new Mesh();
        // A new Mesh is built on every call, and the caller owns it. Because of HideAndDontSave,
        // it stays in memory until the caller destroys it.
        m.hideFlags = HideFlags.HideAndDontSave;

        float half_width = width / 2;
        float half_height = height / 2;

        // 方块几个参数   x = 左， y = 下； z = 右， w = 上
        Vector4 block_size01 = new Vector4(-half_width, -half_height, half_width, half_height);
        // block_size02 is the outer rectangle shrunk by weight on every side, and each border
        // strip lies between the two rectangles. For example, width 10, height 6 and weight 1 give
        // an outer rectangle of (-5,-3,5,3) and an inner one of (-4,-2,4,2), so the left strip
        // covers x -5 to -4 and y -3 to 3.
        Vector4 block_size02 = new Vector4(-half_width + weight, -half_height + weight, half_width - weight, half_height - weight);

        // 构建边界矩形Mesh
        m.vertices = new Vector3[]{

                //左
				new Vector3(block_size01.x, block_size01.y, 0),
				new Vector3(block_size02.x,  block_size01.w, 0),
				new Vector3(block_size02.x, block_size01.y, 0),
				new Vector3(block_size01.x, block_size01.w, 0),

                //右
                new Vector3(block_size02.z, block_size01.y, 0), 
				new Vector3(block_size01.z, block_size01.w, 0),
				new Vector3(block_size01.z, block_size01.y, 0),
                new Vector3(block_size02.z, block_size01.w, 0),

                //上
                new Vector3(block_size01.x, block_size02.w, 0),    
                new Vector3(block_size01.z, block_size01.w, 0),        
                new Vector3(block_size01.z, block_size02.w, 0),      
				new Vector3(block_size01.x, block_size01.w, 0),

                //下
                new Vector3(block_size01.x, block_size01.y, 0),  
                new Vector3(block_size01.z, block_size02.y, 0),  
                new Vector3(block_size01.z, block_size01.y, 0),        
				new Vector3(block_size01.x, block_size02.y, 0)
			};
        // Uses the unit-quad triangle pattern offset by 4 for each strip. Every strip owns four
        // vertices in bottom-left, top-right, bottom-right, top-left order.
        m.triangles = new int[]{

                //左
                0, 1, 2, 
                1, 0, 3,
                //右
                4, 5, 6, 
                5, 4, 7,
                //上
                8, 9, 10, 
                9, 8, 11, 
                //下
                12, 13, 14,
                13, 12, 15

        };
        // Vertices are not shared, so each strip maps the whole texture onto itself. The left and
        // right strips span the full height and the top and bottom strips span the full width, so
        // each of the four corner squares is drawn twice.
        m.uv = new Vector2[]{

                //左
                new Vector2 (0, 0),
                new Vector2 (1, 1),
                new Vector2 (1, 0),
                new Vector2 (0, 1),

                //右
                new Vector2 (0, 0),
                new Vector2 (1, 1),
                new Vector2 (1, 0),
                new Vector2 (0, 1),

                //上
                new Vector2 (0, 0),
                new Vector2 (1, 1),
                new Vector2 (1, 0),
                new Vector2 (0, 1),

                //下
                new Vector2 (0, 0),
                new Vector2 (1, 1),
                new Vector2 (1, 0),
                new Vector2 (0, 1)

			};

        return m;
    }


    /// <summary>
    /// 创建战局border Mesh
    /// </summary>
    public Mesh CreateWarBorderMeshWithBlockLine(float width, float height, float linePosX, float weight)
    {
        // 创建空Mesh
        Mesh m = new Mesh();
        // Builds the same four border strips as CreateWarBorderMesh plus a fifth, vertical strip
        // at linePosX. It also returns a new caller-owned Mesh on every call.
        m.hideFlags = HideFlags.HideAndDontSave;

        float half_width = width / 2;
        float half_height = height / 2;

        // 方块几个参数   x = 左， y = 下； z = 右， w = 上
        Vector4 block_size01 = new Vector4(-half_width, -half_height, half_width, half_height);
        Vector4 block_size02 = new Vector4(-half_width + weight, -half_height + weight, half_width - weight, half_height - weight);
        // The extra strip is weight wide and full height, with its right edge on linePosX. For
        // example, linePosX 2 and weight 1 give x 1 to 2. Its y range matches the border's outer
        // height, so it overlaps the top and bottom strips.
        Vector4 block_line = new Vector4(linePosX - weight, -half_height, linePosX, half_height);
        // 构建边界矩形Mesh
        m.vertices = new Vector3[]{

                //左
				new Vector3(block_size01.x, block_size01.y, 0),
				new Vector3(block_size02.x,  block_size01.w, 0),
				new Vector3(block_size02.x, block_size01.y, 0),
				new Vector3(block_size01.x, block_size01.w, 0),

                //右
                new Vector3(block_size02.z, block_size01.y, 0), 
				new Vector3(block_size01.z, block_size01.w, 0),
				new Vector3(block_size01.z, block_size01.y, 0),
                new Vector3(block_size02.z, block_size01.w, 0),

                //上
                new Vector3(block_size01.x, block_size02.w, 0),    
                new Vector3(block_size01.z, block_size01.w, 0),        
                new Vector3(block_size01.z, block_size02.w, 0),      
				new Vector3(block_size01.x, block_size01.w, 0),

                //下
                new Vector3(block_size01.x, block_size01.y, 0),  
                new Vector3(block_size01.z, block_size02.y, 0),  
                new Vector3(block_size01.z, block_size01.y, 0),        
				new Vector3(block_size01.x, block_size02.y, 0),

                //防守线（右侧线）
                new Vector3(block_line.x, block_line.y, 0),  
                new Vector3(block_line.z, block_line.w, 0),  
                new Vector3(block_line.z, block_line.y, 0),        
				new Vector3(block_line.x, block_line.w, 0),
			};
        // Vertices 16 to 19 follow the same corner order, so the line adds the unit-quad pattern
        // offset by 16.
        m.triangles = new int[]{

                //左
                0, 1, 2, 
                1, 0, 3,
                //右
                4, 5, 6, 
                5, 4, 7,
                //上
                8, 9, 10, 
                9, 8, 11, 
                //下
                12, 13, 14,
                13, 12, 15,
                //防守线（右侧线）
                 16, 17, 18,
                17, 16, 19

        };
        // The line strip also maps the full 0–1 texture range.
        m.uv = new Vector2[]{

                //左
                new Vector2 (0, 0),
                new Vector2 (1, 1),
                new Vector2 (1, 0),
                new Vector2 (0, 1),

                //右
                new Vector2 (0, 0),
                new Vector2 (1, 1),
                new Vector2 (1, 0),
                new Vector2 (0, 1),

                //上
                new Vector2 (0, 0),
                new Vector2 (1, 1),
                new Vector2 (1, 0),
                new Vector2 (0, 1),

                //下
                new Vector2 (0, 0),
                new Vector2 (1, 1),
                new Vector2 (1, 0),
                new Vector2 (0, 1),

                //防守线（右侧线）
                new Vector2 (0, 0),
                new Vector2 (1, 1),
                new Vector2 (1, 0),
                new Vector2 (0, 1)

			};

        return m;
    }

}
