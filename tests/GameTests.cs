/*
 * Each test builds a fresh scene through Program.Build, feeds Program.Run the same text commands
 * the example reads, and checks the ring's position, labels, shown screens, printed sounds and
 * triggers, PlayerPrefs and NetCheck.adstart. The stub's printed output is captured in a
 * StringWriter so that sounds and triggers can be found and counted. Tests run one at a time, as
 * the assembly attribute requires, because the scene list, Input, Time, Console output, the
 * PlayerPrefs file and HttpClient's default proxy are all shared. With the camera where Build puts
 * it, screen (x, y) maps to world z = 20 + (x − 400)/10 and y = 4 + (y − 300)/10.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays the scene that the example builds, with the example's commands.
/// </summary>
public class GameTests
{
    MediumRing ring;
    readonly StringWriter screen = new StringWriter();

    public GameTests()
    {
        // Every HttpClient created after this sends through loopback port 9, where NetCheck's
        // request is expected to fail until the last test points the proxy at its own listener.
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
        // Best score and time start empty; otherwise the file would carry over from the previous
        // test.
        File.Delete("PlayerPrefs.txt");
        // Sounds and triggers are printed by the stub, so the writer lets Beeps and
        // Assert.Contains find them.
        System.Console.SetOut(screen);
        ring = Program.Build();
    }

    static void Play(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Run(command);
        }
    }

    /// <summary>
    /// Carries the ring from the start onto the first roll, touching it after 2 seconds: 3 stars.
    /// </summary>
    static void FirstRoll()
    {
        Play("down 200 260", "move 300 260", "wait 2", "move 370 255", "up", "wait 3");
    }

    /// <summary>
    /// Picks the ring at rest, drags it up off its roll and on to the same place on the next roll
    /// after the given seconds, and lets it go there for 3 seconds.
    /// </summary>
    static void NextRoll(float seconds)
    {
        // From x 200 to 578 is 378 px, or 37.8 world units, the generator's piece length, so the
        // ring lands at the same spot on the next roll.
        Play("down 200 254", "move 300 265", "wait " + seconds, "move 578 255", "up", "wait 3");
    }

    Vector3 Ring => ring.transform.position;

    /// <summary>
    /// A round's end beeps once, in the frame that it starts its one retry coroutine.
    /// </summary>
    int Beeps() => screen.ToString().Split("sound beep").Length - 1;

    [Fact]
    public void MouseDragFollowsThePointerAndLeavingTheBandEndsTheRound()
    {
        Play("down 200 260", "move 300 250");
        // From (300, 250): z = 20 + (300 − 400)/10 = 10 and y = 4 + (250 − 300)/10 = −1.
        Assert.Equal(-1, Ring.y, 3);
        Assert.Equal(10, Ring.z, 3);
        Play("move 300 300", "move 300 300");
        Assert.True(ring.over.activeSelf);
        Assert.False(ring.retry.activeSelf);
        Play("wait 2");
        Assert.True(ring.retry.activeSelf);
        Assert.Equal(1, Beeps());
    }

    [Fact]
    public void TouchDragFollowsTheFingerUntilItIsLifted()
    {
        Play("touch 200 260", "touch 300 265");
        // From (300, 265): y = 4 + (265 − 300)/10 = 0.5.
        Assert.Equal(0.5, Ring.y, 3);
        Assert.Equal(10, Ring.z, 3);
        Play("lift", "touch 350 265");
        Assert.Equal(10, Ring.z, 3);
        Assert.True(Ring.y < 0.5);
    }

    [Fact]
    public void StarCapComesFromTheGapSinceTheRingLeftARoll()
    {
        FirstRoll();
        Assert.Equal("3", ring.strScore.text);
        NextRoll(5);
        Assert.Equal("5", ring.strScore.text);
        NextRoll(0);
        Assert.Equal("7", ring.strScore.text);
        NextRoll(8);
        Assert.Equal("8", ring.strScore.text);
    }

    [Fact]
    public void RingLetGoOverARollFallsOnItAndPaysOnce()
    {
        Play("down 200 260", "move 300 260", "wait 5", "move 370 257", "up");
        Assert.Equal("0", ring.strScore.text);
        Play("wait 0.2");
        // A double third argument is a tolerance of ±0.1, whereas an int one, as further down, is
        // a count of decimal places.
        Assert.Equal(-0.6, Ring.y, 0.1);
        Assert.Equal("2", ring.strScore.text);
        Assert.InRange(Camera.main.transform.position.z, 21, 36);
        Play("wait 1");
        Assert.Equal(1, ring.inGameMenuStars.Count(s => s.activeSelf));
        Play("wait 3");
        Assert.Equal(2, ring.inGameMenuStars.Count(s => s.activeSelf));
        Assert.Equal("2", ring.strScore.text);
        Assert.Equal(37, Camera.main.transform.position.z, 1);
    }

    [Fact]
    public void FifthPassGivesALifeThatAFallBetweenRollsSpends()
    {
        FirstRoll();
        for (int roll = 2; roll <= 6; roll++)
        {
            NextRoll(0);
        }
        Assert.Equal("0", ring.life_no.text);
        Assert.Contains("sound target", screen.ToString());
        Play("down 200 254");
        Assert.Equal("1", ring.life_no.text);
        Assert.True(ring.happy.activeSelf);
        Assert.Contains("trigger shake", screen.ToString());

        Play("move 300 265", "up", "wait 1");
        Assert.Equal("0", ring.life_no.text);
        Assert.True(ring.sad.activeSelf);
        Assert.False(ring.over.activeSelf);
        Assert.Equal(generator.zpos - 58, Ring.z, 3);
        Vector3 at = Camera.main.WorldToScreenPoint(Ring);
        // Drags the ring from where it shows now: 20 px right is 2 world units along z, hence zpos
        // − 56 after zpos − 58.
        Play(FormattableString.Invariant($"down {at.x} {at.y}"), FormattableString.Invariant($"move {at.x + 20} {at.y + 5}"));
        Assert.Equal(generator.zpos - 56, Ring.z, 3);
        Play("wait 3");
        Assert.False(ring.sad.activeSelf);
        Assert.False(ring.over.activeSelf);
    }

    [Fact]
    public void RoundEndsOnAFallWithNoLifeOrADragBackPastTheStart()
    {
        Play("down 200 260", "move 300 260", "wait 2", "up", "wait 1");
        int minutes = timer1.minutes;
        Assert.Contains("sound beep", screen.ToString());
        Assert.True(ring.over.activeSelf && ring.particle.activeSelf);
        Assert.False(ring.timer.activeSelf || ring.retry.activeSelf);
        Play("wait 2");
        Assert.True(ring.retry.activeSelf);
        Assert.Equal(minutes, timer1.minutes);
        Play("down 300 254", "wait 1.5");
        Assert.True(ring.over.activeSelf);
        Assert.Equal(2, Beeps());

        // Build resets the scene for a second round in the same test, while PlayerPrefs on disk
        // stay.
        ring = Program.Build();
        // x −10 maps to z = 20 + (−10 − 400)/10 = −21, the position checked below.
        Play("down 200 260", "move -10 260", "move -50 260");
        Assert.True(ring.over.activeSelf);
        Assert.Equal(-21, Ring.z, 3);
    }

    [Fact]
    public void BestScoreKeepsOnlyAHigherScore()
    {
        FirstRoll();
        Assert.Equal(3, PlayerPrefs.GetInt("scoreM"));
        Assert.Equal(2, PlayerPrefs.GetInt("timeM"));
        NextRoll(5);
        Assert.Equal(5, PlayerPrefs.GetInt("scoreM"));
        int time = PlayerPrefs.GetInt("timeM");
        Assert.True(time > 2);

        ring = Program.Build();
        FirstRoll();
        // The second round's score of 3 is below the stored 5, so both best values stay.
        Assert.Equal(5, PlayerPrefs.GetInt("scoreM"));
        Assert.Equal(time, PlayerPrefs.GetInt("timeM"));
    }

    [Fact]
    public void InternetCheckSetsAdstartOnlyWhenTheRequestIsAnswered()
    {
        // adstart is static, so it is cleared before checking that failed requests leave it false.
        NetCheck.adstart = false;
        for (int i = 0; i < 10; i++)
        {
            Play("wait 0.1");
            // Tests run frames unpaced, so this sleep gives the HTTP request real time to finish.
            Thread.Sleep(50);
        }
        Assert.False(NetCheck.adstart);

        // Port 0 lets the system pick a free port, read back from LocalEndpoint.
        TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
        proxy.Start();
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
        // A minimal proxy: for each connection it reads up to 4096 bytes and answers 200 with an
        // empty body, which WWW reports as no error.
        Task.Run(async () =>
        {
            while (true)
            {
                using (TcpClient client = await proxy.AcceptTcpClientAsync())
                {
                    await client.GetStream().ReadAsync(new byte[4096]);
                    await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n"));
                }
            }
        });
        for (int i = 0; i < 100 && !NetCheck.adstart; i++)
        {
            Play("wait 0.1");
            Thread.Sleep(50);
        }
        proxy.Stop();
        Assert.True(NetCheck.adstart);
    }
}
