/*
 * Checks AcceptChanges on an image collection and on a lone image. The collection drops the
 * Deleted image and turns the Added and Modified ones Unchanged. An image in no collection stays
 * Detached, so the count falls from three to two.
 */
using BeldeLor.VisualizationServices.Model;
using BeldeLor.VisualizationServices.Model.KeyImages;
using Xunit;

namespace BeldeLor.Tests.Model
{
    public class BusinessObjectCollectionTests
    {
        [Fact]
        public void AcceptChangesRemovesDeletedAndSettlesTheRest()
        {
            ImageCollection images = new ImageCollection();
            Image added = new Image(), deleted = new Image(), modified = new Image(), detached = new Image();
            images.Add(added);
            images.Add(deleted);
            images.Add(modified);
            // States are set after each image is added to the collection.
            added.ObjectState = BusinessObjectStateEnum.Added;
            deleted.ObjectState = BusinessObjectStateEnum.Deleted;
            modified.ObjectState = BusinessObjectStateEnum.Modified;

            images.AcceptChanges();
            detached.AcceptChanges();

            Assert.Equal(2, images.Count);
            Assert.False(images.Contains(deleted));
            Assert.Equal(BusinessObjectStateEnum.Unchanged, added.ObjectState);
            Assert.Equal(BusinessObjectStateEnum.Unchanged, modified.ObjectState);
            Assert.Equal(BusinessObjectStateEnum.Detached, detached.ObjectState);
        }
    }
}
