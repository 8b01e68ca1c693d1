// Stand-in for the Aid ad dialog, an ad service: prints what it would show.
public static class Aid {
	public static void showDialog () => System.Console.WriteLine("ad dialog shown");
}
