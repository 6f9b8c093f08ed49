/*
 * Drives the chat page: each button handler disables input, builds a Bible-themed prompt and
 * awaits GenerateResponseFromText, which posts it to a chat-completions endpoint and writes the
 * reply or an error into BotAnswer. Input is re-enabled afterwards, and a shared Random decides
 * whether to show the donation request. A separate button reveals the donation web view and
 * scrolls to it.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Auth0.OidcClient;
using Bible_Bot.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Bible_Bot;

public partial class MainPage: ContentPage
{
    /// <summary>
    /// Seeded from the current millisecond, so the seed is between 0 and 999; both handlers share
    /// it for the donation roll.
    /// </summary>
    private Random random = new Random(DateTime.Now.Millisecond);

    public MainPage()
    {
        this.InitializeComponent();
        Clear.IsVisible = false;
        RandomDonationRequest.IsVisible = false;
        Send.Clicked += async (sender, args) =>
        {
            DonationWebView2.IsVisible = false;
            RandomDonationRequest.IsVisible = false;

            // Returns before disabling the controls, so the entry stays usable after the hint.
            if(MainEntry.Text == null || MainEntry.Text == "")
            {
                BotAnswer.Text = "You need to ask me something in the text input above.";
                return;
            }

            // Blocks a second request while one is pending; the reply is awaited before the
            // controls are enabled again.
            MainEntry.IsEnabled = false;
            Send.IsEnabled = false;
            BotAnswer.Text = "Thinking...please wait";
            // Truncates over-long text, e.g. with MaxLength 500, a 620-character question keeps
            // its first 500 characters.
            if(MainEntry.Text.Length > MainEntry.MaxLength)
            {
                MainEntry.Text = MainEntry.Text.Substring(0, MainEntry.MaxLength);
            }
            string prompt = "You must answer with the wisdom from the bible as though you had the character of Jesus's and God revealed in the bible. This is my question/what I need guidance on: " + MainEntry.Text;

            await GenerateResponseFromText(prompt);
            MainEntry.IsEnabled = true;
            Send.IsEnabled = true;
            // The upper bound is exclusive, so values run from 1 to 30.
            var result = random.NextInt64(1, 31);
            RandomDonationRequest.IsVisible = result == 15;  // one in thirty chance to ask for a donation

        };

        LetsGoButton.Clicked += async (sender, args) =>
        {
            // Hides the intro and entry controls while the devotional loads; the title is reworded
            // so it reads as a question when shown again below.
            MainTitle.IsVisible = false;
            MainTitle.Text = "What do you need guidance with? Let me shed some Biblical light.";
            LetsGoButton.IsVisible = false;
            MainDescription.IsVisible = false;
            MainEntryLayout.IsVisible = false;
            Clear.IsVisible = false;
            Send.IsVisible = false;
            MainEntry.IsEnabled = false;
            Send.IsEnabled = false;
            BotAnswer.Text = "Warming Up :) please wait";
            or.IsVisible = false;

            string startquestionprompt = "Select a Random verse from the entire bible (using today's date as the random seed). Show the verse. give a devotional on the verse. and then a prayer to apply it to ones own life. don't include the words 'random verse' in your response. Start with the words 'Random Devotional' on its own line for the title";
            string prompt = "You must answer with the wisdom from the bible as though you had the character of Jesus's and God revealed in the bible. " + startquestionprompt;

            await GenerateResponseFromText(prompt);
            MainEntryLayout.IsVisible = true;
            // Clear stays hidden until the entry has text again.
            Clear.IsVisible = false;
            MainEntry.IsEnabled = true;
            Send.IsVisible = true;
            Send.IsEnabled = true;
            MainTitle.IsVisible = true;
            var result = random.NextInt64(1, 31);
            RandomDonationRequest.IsVisible = result == 15;  // one in thirty chance to ask for a donation
        };

        // Shows the donation view and animates a scroll to its top.
        MakeDonation2.Clicked += async(sender, args) =>
        {
            DonationWebView2.IsVisible = true;
            await MainScroll.ScrollToAsync(DonationWebView2, ScrollToPosition.Start, true);

        };
    }

    /// <summary>
    /// Sends the prompt as a single user message, then writes the first choice's content into
    /// BotAnswer; the failures it catches all end in the same error text, so callers only await it.
    /// </summary>
    private async Task GenerateResponseFromText(string prompt)
    {
        HttpClient httpClient = new HttpClient();
        var openAiToken = "YOUR_OPEN_AI_TOKEN";
        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", openAiToken);

        var body = new ChatGPTBody();
        body.model = "gpt-3.5-turbo";
        body.messages = new[] { new ChatGPTMessage() { content = prompt, role = "user" } };
        string jsonBody = System.Text.Json.JsonSerializer.Serialize(body);

        HttpResponseMessage postRequest;
        try
        {
            // Uses OPENAI_API_URL when set, otherwise the public completions URL.
            postRequest = await httpClient.PostAsync(Environment.GetEnvironmentVariable("OPENAI_API_URL") ?? "https://api.openai.com/v1/chat/completions", new StringContent(jsonBody, Encoding.UTF8, "application/json"));
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)  // no network, or the request timed out
        {
            BotAnswer.Text = "Error please try again later.";
            return;
        }

        // A non-success status skips parsing and shows the error text.
        if (postRequest.IsSuccessStatusCode)
        {

            try
            {

                // Reading and parsing stay inside the try, so a malformed body or an empty choices
                // array ends in the catch.
                ChatGPTResponse responseObject = JsonSerializer.Deserialize<ChatGPTResponse>(await postRequest.Content.ReadAsStringAsync());
                BotAnswer.Text = responseObject.choices[0].message.content;


            }
            catch (Exception e)
            {
                BotAnswer.Text = "Error please try again later.";
            }

        }
        else
        {
            BotAnswer.Text = "Error please try again later.";
        }

    }

    /// <summary>
    /// Shows Clear only while the entry holds at least one character.
    /// </summary>
    void OnEditorTextChanged(object sender, TextChangedEventArgs e)
    {
        if(MainEntry.Text.Length > 0)
        {
            Clear.IsVisible = true;
        }
        else
        {
            Clear.IsVisible = false;
        }
    }

    void OnEditorCompleted(object sender, EventArgs e)
    {
    }

    private void Clear_OnClicked(object? sender, EventArgs e)
    {
        // Empties the entry; the old text is not kept.
        MainEntry.Text = "";
    }
}
