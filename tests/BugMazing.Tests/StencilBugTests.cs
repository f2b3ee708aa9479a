// Each stencil bug wears a texture on its body (UVMap); the flying ones cast a shadow and drop it.
public class StencilBugTests
{
	// a stencil bug's prefab: its animation and the named parts, each drawn by a renderer
	private static T prefab<T>(params string[] parts) where T : MonoBehaviour
	{
		// The prefab is named after the controller type and its clip after the type plus "Walk",
		// so the bee's clip is "StencilBeeBugControllerWalk".
		var bug = Host.Prefab(typeof(T).Name);
		bug.AddComponent<Animation>().clip = new AnimationClip { name = typeof(T).Name + "Walk" };
		// Each part gets a Renderer so the test can later read the texture on that part's
		// material.
		foreach (string part in parts) UiScene.Child(part, bug.transform, Vector3.zero).AddComponent<Renderer>();
		// The controller is added last, after its animation and parts exist.
		return bug.AddComponent<T>();
	}

	private static StencilBeeBugController bee()
	{
		var bee = prefab<StencilBeeBugController>("Body", "Shadow", "WingLeft", "WingRight", "AntennaLeft", "AntennaRight");
		// The bee's wing and antenna fields are wired by finding its children by name.
		bee.WingLeft = bee.transform.FindChild("WingLeft");
		bee.WingRight = bee.transform.FindChild("WingRight");
		bee.AntennaLeft = bee.transform.FindChild("AntennaLeft");
		bee.AntennaRight = bee.transform.FindChild("AntennaRight");
		return bee;
	}

	[Fact]
	public void EachStencilBugWearsTheTextureOnItsBodyAndTheFlyersDropTheirShadow()
	{
		Host.Reset();
		var stencil = Resources.Load<Texture2D>("Stencils/Stencil");
		var ant = prefab<StencilAntBugController>("Body", "AntennaLeft", "AntennaRight");
		ant.AntennaLeft = ant.transform.FindChild("AntennaLeft");
		ant.AntennaRight = ant.transform.FindChild("AntennaRight");
		// The flyers must stay at indices 6, 7 and 8, because the shadow checks below cast by
		// those positions.
		MonoBehaviour[] prefabs =
		{
			ant, prefab<StencilBlueBeetleBugController>("Body"), prefab<StencilLadyBugController>("Body"),
			prefab<StencilMilkbugController>("Body"), prefab<StencilRoachController>("Body"), prefab<StencilStinkbugController>("Body"),
			bee(), prefab<StencilButterflyBugController>("WingLeft", "WingRight", "Shadow"), prefab<StencilDragonflyBugController>("Body", "Shadow")
		};

		var bugs = new MonoBehaviour[prefabs.Length];
		for (int i = 0; i < prefabs.Length; i++)
		{
			// Only the copy is mapped, so the prefab itself keeps no texture.
			bugs[i] = (MonoBehaviour)Object.Instantiate(prefabs[i]);
			((IStencilBug)bugs[i]).UVMap(stencil);
			// The butterfly has no "Body" part, so its two wings are checked instead.
			foreach (string part in bugs[i] is StencilButterflyBugController ? new[] { "WingLeft", "WingRight" } : new[] { "Body" })
				Assert.Same(stencil, bugs[i].transform.FindChild(part).renderer.material.mainTexture);
		}
		// Ten frames run before the shadows are removed.
		Host.Frames(10);

		((StencilBeeBugController)bugs[6]).RemoveShadow();
		((StencilButterflyBugController)bugs[7]).RemoveShadow();
		((StencilDragonflyBugController)bugs[8]).RemoveShadow();
		// The checks wait one frame after the removals.
		Host.Frame();
		for (int i = 6; i < 9; i++) Assert.Null(bugs[i].transform.FindChild("Shadow"));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void AFlyingStencilBugCastsItsShadowAwayFromTheCameraOnlyOnceMapped()
	{
		Host.Reset();
		var camera = UiScene.MainCamera();
		var parallax = camera.AddComponent<ParallaxManager>();
		var bug = (StencilBeeBugController)Object.Instantiate(bee());
		bug.transform.position = camera.transform.position + new Vector3(500f, 200f, 1900f);
		bug.ParallaxManager = parallax;
		Transform shadow = bug.transform.FindChild("Shadow");

		parallax.ForceUpdate();
		// Before UVMap the shadow sits exactly on the bug.
		Assert.Equal(bug.transform.position, shadow.position);

		bug.UVMap(Resources.Load<Texture2D>("Stencils/Stencil"));
		parallax.ForceUpdate();
		// The offset (200, 80) keeps the 500:200 ratio of the bug's offset from the camera, so the
		// shadow lies further out along that direction.
		Vector3 expected = bug.transform.position + new Vector3(200f, 80f, 0.4f);
		// Precision 2 compares the distance to zero within about 0.005.
		Assert.Equal(0f, Vector3.Distance(expected, shadow.position), 2);
		Assert.Empty(Host.Errors);
	}
}
