/*
 * Runs Bible Bot end to end. Each test points OPENAI_API_URL at the local chat completions server
 * that one ServerFixture starts for the whole class, builds a fresh Phone, taps and types through
 * Execute, then reads controls by their x:Name. The server quotes the last message back, so an
 * expected answer shows exactly which prompt the page sent. The environment variable and
 * Application.Current are shared by the whole process, so parallel runs are turned off and each
 * test sets the variable before it makes its Phone.
 */
using System.Net;
using System.Net.Sockets;
using Bible_Bot;
using Microsoft.AspNetCore.Builder;
using Microsoft.Maui.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bible_Bot.Tests;

// The stand-in chat completions server, on a free loopback port.
public sealed class ServerFixture : IDisposable
{
    /// <summary>
    /// Port 0 makes the system pick a free port, and after the server starts, Urls holds the
    /// address it actually bound, which Open reads.
    /// </summary>
    public WebApplication Server { get; } = OpenAiServer.Start("http://127.0.0.1:0");

    /// <summary>
    /// Runs after the last test of the class and blocks until the server has stopped.
    /// </summary>
    public void Dispose() => Server.StopAsync().Wait();
}

// Bible Bot as MauiProgram starts it, tapped and typed on through the example's phone.
public class MainPageTests(ServerFixture fixture) : IClassFixture<ServerFixture>
{
    const string Question = "This is my question/what I need guidance on: ";

    /// <summary>
    /// With the default path the variable becomes the server's address plus /v1/chat/completions.
    /// Any other path gets a 404 from the server.
    /// </summary>
    Phone Open(string path = "/v1/chat/completions")
    {
        Environment.SetEnvironmentVariable("OPENAI_API_URL", fixture.Server.Urls.First() + path);
        return new Phone();
    }

    /// <summary>
    /// A name that is not in the page's name scope gives default, so the test then fails on null
    /// rather than on a lookup.
    /// </summary>
    static T Find<T>(Phone phone, string name) => phone.Page.FindByName<T>(name);

    static string Answer(Phone phone) => Find<Label>(phone, "BotAnswer").Text!;

    [Fact]
    public void OpensOnMainPageWithOnlyTheWelcomeShown()
    {
        var phone = Open();
        var page = phone.Show();

        Assert.IsType<MainPage>(phone.Page);
        Assert.Contains("Label MainTitle: Hey, it's Bible Bot here, your biblical personal assistant!", page);
        Assert.Contains("Label MainDescription: I'm an AI Bot trained on the Bible", page);
        Assert.Contains("Button LetsGoButton: [Ok, lets go!]", page);
        // Show lists only visible elements, so a name that is absent from it means that control is
        // hidden.
        Assert.DoesNotContain("MainEntry", page);
        Assert.DoesNotContain("Clear", page);
        Assert.DoesNotContain("MakeDonation2", page);
        // The first child of the first child of the donation block is a BoxView. Its Color must
        // equal the Primary resource, which shows the StaticResource reference was resolved.
        var line = (BoxView)((Layout)Find<VerticalStackLayout>(phone, "RandomDonationRequest").Children[0]).Children[0];
        Assert.True(Application.Current!.Resources.TryGetValue("Primary", out var primary));
        Assert.Equal(primary, line.Color);
    }

    [Fact]
    public void LetsGoShowsADevotionalThenTheQuestionEntry()
    {
        var phone = Open();
        phone.Execute("tap LetsGoButton");

        // The server answers model + " answers \"" + last content, so this prefix shows the
        // devotional prompt was sent as the last message, with gpt-3.5-turbo as the model.
        Assert.StartsWith("gpt-3.5-turbo answers \"You must answer with the wisdom from the bible", Answer(phone));
        Assert.Contains("Start with the words 'Random Devotional' on its own line for the title\"", Answer(phone));
        Assert.True(Find<StackLayout>(phone, "MainEntryLayout").IsVisible);
        Assert.True(Find<Editor>(phone, "MainEntry").IsEnabled);
        Assert.True(Find<Button>(phone, "Send") is { IsVisible: true, IsEnabled: true });
        Assert.False(Find<Button>(phone, "LetsGoButton").IsVisible);
        Assert.False(Find<Label>(phone, "MainDescription").IsVisible);
        Assert.True(Find<Label>(phone, "MainTitle") is { IsVisible: true, Text: "What do you need guidance with? Let me shed some Biblical light." });
    }

    [Fact]
    public void SendAnswersTheQuestionWithBibleWisdom()
    {
        var phone = Open();
        phone.Execute("tap LetsGoButton");
        phone.Execute("type How do I forgive?");
        phone.Execute("tap Send");

        // The sent message is the fixed instruction, then Question, then the typed text.
        Assert.Equal("gpt-3.5-turbo answers \"You must answer with the wisdom from the bible as though you had the character of Jesus's and God revealed in the bible. "
            + Question + "How do I forgive?\"", Answer(phone));
        // Execute returns only after the handlers that the tap started have finished, so the
        // controls are already back to enabled.
        Assert.True(Find<Button>(phone, "Send").IsEnabled);
        Assert.True(Find<Editor>(phone, "MainEntry").IsEnabled);
    }

    [Fact]
    public void SendWithoutAQuestionAsksForOne()
    {
        var phone = Open();
        phone.Execute("tap LetsGoButton");
        phone.Execute("tap Send");

        Assert.Equal("You need to ask me something in the text input above.", Answer(phone));
    }

    [Fact]
    public void SendCutsAQuestionTo350Characters()
    {
        var phone = Open();
        phone.Execute("tap LetsGoButton");
        // Types 356 characters. Both the quoted question and the editor stop at 350, so the text
        // is cut before sending and the rest is dropped from the editor too.
        phone.Execute("type " + new string('a', 350) + "beyond");
        phone.Execute("tap Send");

        Assert.EndsWith(Question + new string('a', 350) + "\"", Answer(phone));
        Assert.Equal(350, Find<Editor>(phone, "MainEntry").Text!.Length);
    }

    [Fact]
    public void AnAnswerThatIsNoSuccessShowsAnError()
    {
        // This path answers 404, which the page shows as the general error.
        var phone = Open("/v1/missing");
        phone.Execute("tap LetsGoButton");

        Assert.Equal("Error please try again later.", Answer(phone));
    }

    [Fact]
    public void AnUnreachableServerShowsAnErrorAndLeavesTheQuestionEntryUsable()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);  // a free port that nothing listens on
        listener.Start();
        listener.Stop();
        // The address is set here by hand, without Open, so that the request's connection is
        // refused.
        Environment.SetEnvironmentVariable("OPENAI_API_URL", $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/v1/chat/completions");
        var phone = new Phone();
        phone.Execute("tap LetsGoButton");

        Assert.Equal("Error please try again later.", Answer(phone));
        phone.Execute("type Why?");
        phone.Execute("tap Send");
        // A second failure, this time through Send, shows the same message and still leaves Send
        // and the editor usable.
        Assert.Equal("Error please try again later.", Answer(phone));
        Assert.True(Find<Button>(phone, "Send") is { IsVisible: true, IsEnabled: true });
        Assert.True(Find<Editor>(phone, "MainEntry").IsEnabled);
    }

    [Fact]
    public void TypingShowsClearWhichEmptiesTheQuestion()
    {
        var phone = Open();
        phone.Execute("tap LetsGoButton");

        // Execute answers with Show(), so the Clear button appears once text is typed, and no line
        // names it after it is tapped.
        Assert.Contains("Button Clear: [Clear]", phone.Execute("type Why?"));
        Assert.DoesNotContain("Clear", phone.Execute("tap Clear"));
        Assert.Equal("", Find<Editor>(phone, "MainEntry").Text);
    }

    [Fact]
    public void MakeADonationShowsThePaymentPage()
    {
        var phone = Open();
        // Execute taps only visible buttons, so the block is shown by hand to make its button
        // tappable.
        Find<VerticalStackLayout>(phone, "RandomDonationRequest").IsVisible = true;  // as one answer in thirty does

        Assert.Contains("WebView DonationWebView2: https://buy.stripe.com/YOUR_PAYMENT_LINK_ID", phone.Execute("tap MakeDonation2"));
    }
}
