// Stand-in for nend's ad icon, an ad service: prints what it would show.
public class NendAdIcon {
	public static NendAdIcon Instance = new NendAdIcon();
	public void Show () => System.Console.WriteLine("ad icon shown");
	public void Hide () => System.Console.WriteLine("ad icon hidden");
}
