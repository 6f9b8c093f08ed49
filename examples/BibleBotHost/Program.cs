// Bible Bot on a console instead of a phone: shows the page, then reads "tap NAME" and "type TEXT" lines
// from standard input and shows the page after each, until the input ends.
var phone = new Phone();
Console.WriteLine(phone.Show());
// Ends when ReadLine gives null, at the end of standard input.
while (Console.ReadLine() is { } line)
    Console.WriteLine(phone.Execute(line));
