/*
 * Serves a self-contained roulette page and echoes back the choice it posts. Index writes the
 * fixed HTML. The page's script asks for a count, builds that many text inputs, and on a click of
 * the circle cycles through the non-empty entries before picking one at random and storing it in a
 * hidden field. Submitting that form posts selectedText to /spin/random, and Random writes the
 * value back HTML-encoded inside a sentence.
 */
using Microsoft.AspNetCore.Http;
using System.Text.Json;
using System.Text.Encodings.Web;

namespace Server.HTML
{
    public class Spin
    {
        /// <summary>
        /// The script runs five display phases of 2 seconds each, refreshing every 10, 50, 100, 300
        /// and 750 ms, so a spin lasts 10 seconds; the 750 ms phase, for example, shows about two
        /// changes. The final pick is drawn uniformly from the candidates, regardless of the text
        /// last shown. spinning ignores clicks while a spin runs, and with no non-empty entry the
        /// page shows an alert instead. Submitting before any spin posts an empty selectedText.
        /// </summary>
        private static string html =
@"
<!DOCTYPE html>
<html>
<head>
    <title>Roulette</title>
    <style>
        #container {
            display: flex;
            flex-direction: column;
            align-items: center;
            justify-content: center;
            height: 100vh;
        }
        .input-area {
            margin-bottom: 10px;
        }
        #roulette {
            width: 200px;
            height: 200px;
            border-radius: 50%;
            background-color: red;
            color: white;
            display: flex;
            justify-content: center;
            align-items: center;
            font-size: 24px;
            margin-top: 20px;
            transition: opacity 0.5s ease-in-out;
            cursor: pointer;
        }
    </style>
</head>
<body>
    <div id='container'>
        <h1>Spin the Roulette!</h1>
        <form id='configForm'>
            <label for='inputNumber'>Enter the number of texts:</label>
            <input type='number' id='inputNumber' name='inputNumber' min='1'>
            <button type='button' onclick='configureRoulette()'>Configure</button>
        </form>
        <div id='inputAreas' style='display: none;'></div>
        <div id='roulette' style='display: none;' onclick='spinRoulette()'>Click to Spin!</div>
        <form id='spinForm' method='post' action='/spin/random' style='display: none;'>
            <input type='hidden' name='selectedText' id='selectedTextInput'>
            <button type='submit'>Submit</button>
        </form>
    </div>
    <script>
        function configureRoulette() {
            const inputNumber = document.getElementById('inputNumber').value;
            const inputAreas = document.getElementById('inputAreas');
            inputAreas.innerHTML = '';
            
            for (let i = 0; i < inputNumber; i++) {
                const inputArea = document.createElement('div');
                inputArea.classList.add('input-area');
                inputArea.innerHTML = `
                    <label for='text${i}'>Enter text ${i + 1}:</label>
                    <input type='text' id='text${i}' name='text${i}'>
                `;
                inputAreas.appendChild(inputArea);
            }
            
            document.getElementById('configForm').style.display = 'none';
            document.getElementById('inputAreas').style.display = 'block';
            document.getElementById('roulette').style.display = 'flex';
            document.getElementById('spinForm').style.display = 'flex';
        }
        
        let spinning = false;
        function spinRoulette() {
            if (!spinning) {
                spinning = true;
                const texts = document.querySelectorAll('input[type=text]');
                const candidates = [];
                texts.forEach(text => {
                    if (text.value.trim() !== '') {
                        candidates.push(text.value.trim());
                    }
                });
                if (candidates.length > 0) {
                    let counter = 0;
                    const intervals = [10, 50, 100, 300, 750];
                    let timeout = 0;
                    intervals.forEach((interval, index) => {
                        setTimeout(() => {
                            const intervalId = setInterval(() => {
                                document.getElementById('roulette').innerText = candidates[counter % candidates.length];
                                counter++;
                            }, interval);
                            setTimeout(() => {
                                clearInterval(intervalId);
                                if (index === intervals.length - 1) {
                                    const selectedText = candidates[Math.floor(Math.random() * candidates.length)];
                                    document.getElementById('roulette').innerText = selectedText;
                                    document.getElementById('selectedTextInput').value = selectedText;
                                    spinning = false;
                                }
                            }, 2000); // 2 seconds
                        }, timeout);
                        timeout += 2000; // 2 seconds
                    });
                } else {
                    alert('Please enter at least one text.');
                }
            }
        }
    </script>
</body>
</html>
";
        /// <summary>
        /// Writes the same fixed page in response to every request.
        /// </summary>
        public static async Task Index(HttpContext context)
        {
            await context.Response.WriteAsync(html);
        }

        /// <summary>
        /// Request.Form throws when the request body is not a form. A missing field gives an empty
        /// StringValues, so the reply reads The roulette landed on: !
        /// </summary>
        public static async Task Random(HttpContext context)
        {
            var selectedText = context.Request.Form["selectedText"];
            // Encoding makes any markup in the posted text display as literal characters.
            await context.Response.WriteAsync($"The roulette landed on: {HtmlEncoder.Default.Encode(selectedText.ToString())}!");
        }
    }
}
