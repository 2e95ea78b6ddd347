/*
 * Checks endpoints that take no token: the home page, the semaphore images for an order status,
 * and the GIF lookup, including what each answers for an unknown number.
 */
namespace APIDelivery.Tests;

public class HostTests
{
    [Fact]
    public async Task HomePageShowsItsTitle()
    {
        Assert.Contains("<title>Home Page</title>", await Api.Get("/"));
    }

    [Fact]
    public async Task SemaphoreStatusAnswersTheImagesOfThatState()
    {
        // Status 5 maps to the terminado images; only the path endings are checked, so the host
        // part may vary.
        var reply = await Api.Find("Delivery_Img_Semaforo_StatusController", new { num_status = 5 });
        Assert.Equal(1, (int)reply["Activo"]);
        Assert.EndsWith("/terminado.png", (string)reply["data"][0]["path_img"]);
        Assert.EndsWith("/terminado5.png", (string)reply["data"][0]["path_status"]);

        reply = await Api.Find("Delivery_Img_Semaforo_StatusController", new { num_status = 8 });
        // Status 8 still answers a row, with the text ERROR in path_img instead of a path.
        Assert.Equal("ERROR", (string)reply["data"][0]["path_img"]);
    }

    [Fact]
    public async Task GifAnswersTheAnimationAndAnUnknownNumberAnError()
    {
        var reply = await Api.Find("Delivery_GIFController", new { num_gif = 2 });
        Assert.Equal(1, (int)reply["Activo"]);
        Assert.Equal("placeholder", (string)reply["data"][0]["nm"]);

        // Unlike the semaphore, an unknown GIF number answers Activo 0, a message and an empty
        // data array.
        reply = await Api.Find("Delivery_GIFController", new { num_gif = 9 });
        Assert.Equal(0, (int)reply["Activo"]);
        Assert.NotEmpty((string)reply["Message"]);
        Assert.Empty(reply["data"].AsArray());
    }
}
