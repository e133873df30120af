using UnityEngine;
using Xunit;

public class CarTests : SceneTest
{
	[Fact]
	public void CarScratch()
	{
		Game game = GameScene.Build();
		Car car = Car.LocalPlayerCar;
		Engine.Frames(5);
		Assert.True(car.IsReady);
	}
}
