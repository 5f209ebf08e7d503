/*
 * Checks that the model wrapper pool reuses instances: for each model type except Nothing, a
 * released wrapper is the next one handed out. The final release leaves the wrapper back in the
 * pool.
 */
using System;
using TD;
using Xunit;

[Collection("Game")]
public class ModelWrapperPoolTests
{
    [Fact]
    public void ReleasedWrapperIsHandedOutAgain()
    {
        foreach (ModelType type in Enum.GetValues<ModelType>())
        {
            if (type == ModelType.Nothing)
                continue;
            ModelWrapper wrapper = ModelWrapperPool.GetModelWrapper(type);
            Assert.Equal("Models/" + type, wrapper.ModelName);
            ModelWrapperPool.ReleaseModelWrapper(wrapper, type);
            Assert.Same(wrapper, ModelWrapperPool.GetModelWrapper(type));
            ModelWrapperPool.ReleaseModelWrapper(wrapper, type);
        }
    }
}
